/*
 * Shared spawn logic for effects: it plays an optional FMOD one-shot sound and then acquires a
 * pooled VFX object, keeping at most one tracked VFX at a time. Subclasses call PlayFX from their
 * own triggers and can override VFXSpawned to check the spawned object. If a linked transform is
 * assigned and the caller passes no parent, position, scale and rotation are derived from that
 * transform, either by parenting to it or by copying its world position and local scale.
 */
using FMODUnity;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.Events;

public abstract class PlayFXBase : MonoBehaviour
{
    #region Variables
    [Tooltip("X offset is only useful when ignoring rotation, otherwise it can cause issues")]
    [SerializeField]
    protected Vector2 _spawnOffset = Vector2.zero;
    [SerializeField]
    protected Vector3 _spawnScale = Vector3.one;
    [SerializeField]
    protected PoolableObjectReference _onActivateVFX;
    [PreviouslySerializedAs("_parent")]
    [SerializeField]
    protected Transform _linkedScaleAndPosition;
    [Tooltip("Should not be enabled if object will be destroyed")]
    [SerializeField]
    protected bool _parentToLinkedTransform;
    [PreviouslySerializedAs("_multiplyZScaleByParent")]
    [SerializeField]
    protected bool _multiplyZScaleByLinked;
    [Tooltip("Attempts to set the rotation to no rotation in worldspace")]
    [SerializeField]
    protected bool _ignoreRotation;
    [SerializeField]
    protected EventReference _onActivateSFX;
    [SerializeField]
    protected bool _playSoundAttached;

    /// <summary>
    /// The VFX from the most recent spawn callback; StopVFX stops it and clears it.
    /// </summary>
    protected VFXObject _spawnedVFX;
    #endregion

    #region PlayFX
    protected virtual void PlayFX()
    {
        // Uses the serialized offset as the position with no parent, so the linked-transform rules
        // below decide placement when a linked transform is set.
        PlayFX(_spawnOffset, _spawnScale, Quaternion.identity);
    }

    protected virtual void PlayFX(Vector3 spawnPosition, Vector3 spawnScale, Quaternion spawnRotation, Transform parent = null)
    {
        // The sound plays even when no VFX is assigned; attached sounds follow this game object.
        if (!_onActivateSFX.IsNull)
        {
            if (_playSoundAttached)
            {
                RuntimeManager.PlayOneShotAttached(_onActivateSFX, gameObject);
            }
            else
            {
                RuntimeManager.PlayOneShot(_onActivateSFX, transform.position);
            }
        }

        if (_onActivateVFX != null)
        {
            // Stops the previous effect first so a repeated trigger does not leave an untracked
            // VFX running.
            StopVFX();

            // When parent is not set manually through the parameter, but we assigned one in the editor, we'll use that one when possible to not have inconsistent behaviour between applications. Setting the parent to true manually in the editor will result in choosing this behaviour.
            if (_linkedScaleAndPosition != null && parent == null)
            {
                if (_parentToLinkedTransform)
                {
                    // When parented, the offset stays local and x/y scale is not multiplied by the
                    // linked scale. spawnScale is a copied struct, so Set changes only this call's
                    // value. With _spawnScale (1,1,2), a linked x scale of 3 and the z flag set, z
                    // becomes 6.
                    spawnPosition = _spawnOffset;
                    spawnScale.Set(_spawnScale.x, _spawnScale.y, _multiplyZScaleByLinked ? _spawnScale.z * _linkedScaleAndPosition.localScale.x : _spawnScale.z);
                    // The inverse of this object's rotation is used when ignoring rotation.
                    spawnRotation = _ignoreRotation ? Quaternion.Inverse(transform.rotation) : Quaternion.identity;
                    parent = _linkedScaleAndPosition;
                }
                else
                {
                    // Offset is scaled by the linked transform's x/y scale. A linked object at
                    // (5,0,0) with scale (2,3,1) and offset (1,1) gives (7,3,0).
                    spawnPosition = _linkedScaleAndPosition.position + new Vector3(_spawnOffset.x * _linkedScaleAndPosition.localScale.x, _spawnOffset.y * _linkedScaleAndPosition.localScale.y, 0);
                    spawnScale.Set(_spawnScale.x * _linkedScaleAndPosition.localScale.x, _spawnScale.y * _linkedScaleAndPosition.localScale.y, _multiplyZScaleByLinked ? _spawnScale.z * _linkedScaleAndPosition.localScale.x : _spawnScale.z);
                    spawnRotation = _ignoreRotation ? Quaternion.identity : transform.rotation;
                }
            }

            // Spawning goes through the pool, which hands the object back through VFXSpawned.
            PooledObjects.Instance.AcquireObject(_onActivateVFX, new VFXContext(gameObject, spawnPosition, spawnRotation, spawnScale, parent), VFXSpawned);
        }
    }

    protected virtual void VFXSpawned(ManuallyInitialized manuallyInitialized)
    {
        // Records the spawned object so StopVFX can reach it later.
        _spawnedVFX = manuallyInitialized.GetComponent<VFXObject>();
    }
    #endregion

    #region StopVFX
    protected virtual void StopVFX()
    {
        if (_spawnedVFX != null)
        {
            _spawnedVFX.Stop();
            _spawnedVFX = null;
        }
    }
    #endregion
}
