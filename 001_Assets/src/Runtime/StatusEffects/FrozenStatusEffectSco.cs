/*
 * Status-effect asset adding a PoolableObjectReference for the freeze-kill visual effect and two
 * max-health percentage damage values, one for mini bosses and one for bosses, each limited to 0
 * to 100 in the Inspector.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Scriptable Objects/StatusEffect/FrozenStatusEffect")]
public class FrozenStatusEffectSco : StatusEffectSco
{
    [Header("Frozen unique parameters")]
    [SerializeField] private PoolableObjectReference _onFreezeKillVFX;
    [SerializeField, Range(0f, 100f)] private float _miniBossMaxHealthPercentileDamage;
    [SerializeField, Range(0f, 100f)] private float _bossMaxHealthPercentileDamage;

    public PoolableObjectReference OnFreezeKillVFX => _onFreezeKillVFX;
    public float MiniBossMaxHealthPercentileDamage => _miniBossMaxHealthPercentileDamage;
    public float BossMaxHealthPercentileDamage => _bossMaxHealthPercentileDamage;
}
