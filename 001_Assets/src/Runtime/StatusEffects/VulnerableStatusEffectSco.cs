/*
 * Vulnerable asset made from the Create menu, adding a stack cap and two per-stack values to the
 * shared status-effect data.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Scriptable Objects/StatusEffect/VulnerableStatusEffect")]
public class VulnerableStatusEffectSco : StatusEffectSco
{
    [Header("Vulnerable unique parameters")]
    [SerializeField] private int _maxAmountOfStacks;
    /// <summary>
    /// Range keeps Inspector edits of both per-stack values within 0 to 100.
    /// </summary>
    [SerializeField, Range(0f, 100f)] private float _damageReductionPerstack;
    [SerializeField, Range(0f, 100f)] private float _reductionBreakPerStack;

    public int MaxAmountOfStacks => _maxAmountOfStacks;
    public float DamageReductionPerStack => _damageReductionPerstack;
    public float ReductionBreakPerStack => _reductionBreakPerStack;
}
