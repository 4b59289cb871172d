using UnityEngine;

/// <summary>
/// The weapon in the player's hands.
/// </summary>
public class WeaponScript : MonoBehaviour
{
    [System.Serializable]
    public class WeaponSettings
    {
        public int bulletsPerClip;
        public int reserveBullets;
    }

    public WeaponSettings wSettings;
}
