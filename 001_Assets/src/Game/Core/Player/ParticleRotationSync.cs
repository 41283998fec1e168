/*
 * Sets the start rotation of new particles to the opposite of the parent's z rotation, converted
 * from degrees to radians; a parent at 90 degrees gives -π/2 (about -1.571). It runs on Awake and
 * on every OnEnable, and does nothing when there is no parent.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleRotationSync : MonoBehaviour
{
    private ParticleSystem _particleSystem;
    private Transform _parentTransform;
    private ParticleSystem.MainModule _mainModule;

    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        _mainModule = _particleSystem.main;

        if (transform.parent != null)
        {
            _parentTransform = transform.parent;
        }
        else
        {
            Peldedex.Logs.Log.PostWarning("ParticleRotationSync: No parent found!");
        }

        TryCorrectFacing();
    }

    private void OnEnable()
    {
        TryCorrectFacing();
    }

    private void TryCorrectFacing()
    {
        if (_parentTransform != null && _particleSystem != null)
        {
            _mainModule.startRotation = -_parentTransform.eulerAngles.z * Mathf.Deg2Rad;
        }
    }
}
