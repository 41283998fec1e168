/*
 * Damage and knockback modifiers tied to a layer mask.
 */
using UnityEngine;

[System.Serializable]
public struct LayerModifier
{
    public LayerMask Layer;
    public float DamageModifier;
    public float KnockbackModifier;
}
