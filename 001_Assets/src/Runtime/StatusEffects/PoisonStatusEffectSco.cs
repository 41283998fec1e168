/*
 * Poison asset made from the Create menu, adding two Inspector-tuned values to the shared
 * status-effect data.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Scriptable Objects/StatusEffect/PoisonStatusEffect")]
public class PoisonStatusEffectSco : StatusEffectSco
{
    [Header("Poison unique parameters")]
    [SerializeField] private float _damagePerBeat;
    [SerializeField] private float _maxHealthPercentileDamage;

    /// <summary>
    /// Read-only getters expose the serialized Inspector values to runtime code.
    /// </summary>
    public float DamagePerBeat => _damagePerBeat;
    public float MaxHealthPercentileDamage => _maxHealthPercentileDamage;
}
