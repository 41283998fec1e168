/*
 * Sets a target GameObject active or inactive at three points of the pool lifecycle, using one
 * serialized flag each for EarlyInitialize, PrepareForUsage and SoftDestroy; Initialize and
 * LateInitialize leave it unchanged.
 */
using UnityEngine;

public class SetEnabledInPool : MonoBehaviour, IUseManualInitialization
{
    [SerializeField] private GameObject _target;

    [SerializeField] private bool _earlyInitialize;
    [SerializeField] private bool _prepareForUsage;
    [SerializeField] private bool _softDestroy;
    
    public void EarlyInitialize(InitializationContext context)
    {
        _target.SetActive(_earlyInitialize);
    }

    public void Initialize(InitializationContext context)
    {
    }

    public void LateInitialize(InitializationContext context)
    {
    }

    public void PrepareForUsage()
    {
        _target.SetActive(_prepareForUsage);
    }

    public void SoftDestroy()
    {
        _target.SetActive(_softDestroy);
    }
}
