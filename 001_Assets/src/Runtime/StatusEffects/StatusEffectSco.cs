/*
 * Base status-effect asset holding a status type, a duration as a BeatSecondVariable and a
 * PoolableObjectReference for its visual effect, each exposed read-only. Subclasses add their own
 * fields.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

[CreateAssetMenu(menuName = "Scriptable Objects/StatusEffect/StatusEffect")]
public class StatusEffectSco : ScriptableObject
{
    [SerializeField] private EStatusType _statusType;
    [SerializeField] private BeatSecondVariable _duration;
    [SerializeField] private PoolableObjectReference _vfx;

    public EStatusType StatusType => _statusType;
    public BeatSecondVariable Duration => _duration;
    public PoolableObjectReference VFX => _vfx;
}
