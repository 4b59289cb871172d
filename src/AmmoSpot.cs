using UnityEngine;

/// <summary>
/// A buy spot in the map. ConnectMenu hands it the room controller and its own transform.
/// </summary>
public class AmmoSpot : MonoBehaviour
{
    public RoomController rc;
    public Transform thisT;
}
