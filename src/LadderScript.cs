using UnityEngine;

/// <summary>
/// Marks a ladder of the map; ConnectMenu adds it to each child of Ladders.
/// </summary>
public class LadderScript : MonoBehaviour
{
}
