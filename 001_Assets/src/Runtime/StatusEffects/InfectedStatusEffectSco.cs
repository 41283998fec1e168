/*
 * Status-effect asset adding a summon limit and the PoolableObjectReference to spawn as a summon
 * to the base settings.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Scriptable Objects/StatusEffect/InfectedStatusEffect")]
public class InfectedStatusEffectSco : StatusEffectSco
{
    [Header("Infected unique parameters")]
    [SerializeField] private int _summonLimit;
    [SerializeField] private PoolableObjectReference _summonToSpawn;

    public int SummonLimit => _summonLimit;
    public PoolableObjectReference SummonToSpawn => _summonToSpawn;
}
