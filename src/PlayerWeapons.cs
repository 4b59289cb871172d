using UnityEngine;

/// <summary>
/// The weapons of a player: the one in hand, and the sets the buy menu sells.
/// </summary>
public class PlayerWeapons : MonoBehaviour
{
    [System.Serializable]
    public class WeaponSet
    {
        public string weaponName;
        public int weaponCost;
        // cnst minus the cost, as the HUD compares it with the money.
        public int obfuscatedPrice;
        public WeaponScript.WeaponSettings wSettings;

        public WeaponSet(string weaponName, int weaponCost, int bulletsPerClip, int reserveBullets)
        {
            this.weaponName = weaponName;
            this.weaponCost = weaponCost;
            obfuscatedPrice = GameSettings.cnst - weaponCost;
            wSettings = new WeaponScript.WeaponSettings { bulletsPerClip = bulletsPerClip, reserveBullets = reserveBullets };
        }
    }

    public WeaponScript currentSelectedWeapon;
}
