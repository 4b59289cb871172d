using UnityEngine;

/// <summary>
/// Our player in the match, spawned by RoomController.
/// </summary>
public class PlayerNetwork : MonoBehaviour
{
    public bool playerKilled;
    public PlayerWeapons playerWeapons;
}
