using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The armory's weapons and the player's choices. The HUD's buy buttons name the weapons by their
/// index in these lists.
/// </summary>
public class BuyMenu : MonoBehaviour
{
    public List<PlayerWeapons.WeaponSet> primaryWeaponsTmp = new List<PlayerWeapons.WeaponSet>
    {
        new PlayerWeapons.WeaponSet("UMP40", 1200, 25, 75),
        new PlayerWeapons.WeaponSet("REMINGTON870", 1700, 8, 32),
        new PlayerWeapons.WeaponSet("AWP05", 4750, 10, 30),
    };
    public List<PlayerWeapons.WeaponSet> secondaryWeaponsTmp = new List<PlayerWeapons.WeaponSet>
    {
        new PlayerWeapons.WeaponSet("USP", 200, 12, 24),
    };
    public List<PlayerWeapons.WeaponSet> specialWeaponsTmp = new List<PlayerWeapons.WeaponSet>
    {
        new PlayerWeapons.WeaponSet("KNIFE", 0, 0, 0),
    };

    public int selectedPrimary, selectedSecondary, selectedSpecial;
    // 1, 2 or 3: the weapon type InvokeApplyWeapon puts into the player's hands.
    public int lastSelectedWeapon;
    public RoomController rc;

    public void InvokeApplyWeapon()
    {
        PlayerWeapons.WeaponSet weapon = lastSelectedWeapon == 1 ? primaryWeaponsTmp[selectedPrimary]
            : lastSelectedWeapon == 2 ? secondaryWeaponsTmp[selectedSecondary] : specialWeaponsTmp[selectedSpecial];
        PlayerWeapons weapons = rc.ourPlayer.playerWeapons;
        if (!weapons.currentSelectedWeapon)
            weapons.currentSelectedWeapon = weapons.gameObject.AddComponent<WeaponScript>();
        weapons.currentSelectedWeapon.wSettings = weapon.wSettings;
    }
}
