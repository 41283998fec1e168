/*
 * Status-effect asset adding a stack cap and an experience increase per stack, limited to 0 to 100
 * in the Inspector, to the base settings.
 */
using I2.Loc;
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/StatusEffect/DevilrusStatusEffect")]
public class DevilrusStatusEffectSco : StatusEffectSco
{
    [Header("Devilrus unique parameters")]
    [SerializeField] private int _maxAmountOfStacks;
    [SerializeField, Range(0f, 100f)] private float _expIncreasePerStack;

    public int MaxAmountOfStacks => _maxAmountOfStacks;
    public float ExpIncreasePerStack => _expIncreasePerStack;
}
