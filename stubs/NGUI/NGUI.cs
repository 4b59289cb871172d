// Replacement for NGUI, the UI toolkit the game's screens are made with: only the widgets and
// helpers the game's scripts use. Nothing is drawn; the host (example/) shows the widgets' text
// and colours.
using UnityEngine;

public class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public Transform target;
        public int absolute;
    }

    public AnchorPoint leftAnchor = new AnchorPoint(), rightAnchor = new AnchorPoint();
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
}

/// <summary>Each change of the text is printed, as the screen would show it.</summary>
public class UILabel : UIWidget
{
    string shown = string.Empty;

    public string text
    {
        get => shown;
        set
        {
            if (value != shown) Debug.Log(name + ": " + value);
            shown = value;
        }
    }
}

public class UISprite : UIWidget { }

public class UIButton : MonoBehaviour
{
    public Color defaultColor = Color.white;
}

public static class NGUITools
{
    /// <summary>Instantiates the prefab under the parent.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab) => prefab.Clone(parent.transform);

    public static void DestroyChildren(Transform t)
    {
        foreach (Transform child in t) Object.Destroy(child.gameObject);
    }
}
