using UnityEngine;

/// <summary>
/// The match chat on the HUD object; RoomNGUI_Controller links it with the room controller.
/// </summary>
public class MultiplayerChat : MonoBehaviour
{
    public RoomController rc;
}
