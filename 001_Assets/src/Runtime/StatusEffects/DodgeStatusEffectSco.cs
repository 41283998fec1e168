/*
 * Status-effect asset adding a PoolableObjectReference for the dodge visual effect to the base
 * settings.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Scriptable Objects/StatusEffect/DodgeStatusEffect")]
public class DodgeStatusEffectSco : StatusEffectSco
{
    [Header("Dodge unique parameters")]
    [SerializeField] private PoolableObjectReference _onDodgeVFX;

    public PoolableObjectReference OnDodgeVFX => _onDodgeVFX;
}
