/*
 * Slow asset made from the Create menu, adding a stack cap and a per-stack amount to the shared
 * status-effect data.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Scriptable Objects/StatusEffect/SlowStatusEffect")]
public class SlowStatusEffectSco : StatusEffectSco
{
    [Header("Slow unique parameters")]
    [SerializeField] private int _maxAmountOfStacks;
    [SerializeField] private float _slowAmountPerStack;

    public int MaxAmountOfStacks => _maxAmountOfStacks;
    public float SlowAmountPerStack => _slowAmountPerStack;
}
