/*
 * Icon sprite and localized name shown for a drop.
 */
using I2.Loc;
using UnityEngine;


[System.Serializable]
public struct DropInformation
{
    public Sprite Icon;
    public LocalizedString DropName;
}
