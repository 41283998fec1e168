/*
 * Context giving a weapon UI element its WeaponsUIController, the PlayerActive weapon, an index
 * and an IsEmpowered flag.
 */
using UnityEngine;

public class WeaponUIContext : InitializationContext
{
    public WeaponsUIController Controller;
    public PlayerActive Weapon;
    public int WeaponIndex;
    public bool IsEmpowered;

    public WeaponUIContext(GameObject sourceObject, WeaponsUIController controller, PlayerActive weapon, int weaponIndex, bool isEmpowered)
        : base(sourceObject)
    {
        Controller = controller;
        Weapon = weapon;
        WeaponIndex = weaponIndex;
        IsEmpowered = isEmpowered;
    }
}
