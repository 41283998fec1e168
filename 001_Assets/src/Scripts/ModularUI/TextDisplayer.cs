/*
 * Spawns pooled floating text, either as a raw string or as a localization term, optionally
 * parented to this object. When flagged, it registers itself as the static instance; a second
 * flagged copy logs a warning and removes only this component.
 */
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.Events;

public class TextDisplayer : MonoBehaviour
{
    [SerializeField]
    private bool _makeInstance = true;

    [SerializeField]
    private PoolableObjectReference _template;

    public static TextDisplayer Instance { get; private set; }

    private void Awake()
    {
        if (_makeInstance)
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                this.PostWarning("TextDisplayer instance already existed, self destructing this script.");
                Destroy(this);
            }
        }
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the static reference, so a destroyed duplicate
        // leaves the first one in place.
        if (_makeInstance && Instance == this)
        {
            Instance = default;
        }
    }

    public void SpawnText(Vector3 position, Quaternion rotation, string text, Color colour, bool parented = true, UnityAction<ManuallyInitialized> callback = null, bool isLocalizedTerm = false)
    {
        if (isLocalizedTerm)
        {
            PooledObjects.Instance.AcquireObject(_template, new LocalizedTextSpawnContext(gameObject, position, rotation, parented ? transform : null, new I2.Loc.LocalizedString { mTerm = text }, colour), callback);
        }
        else
        {
            PooledObjects.Instance.AcquireObject(_template, new NonLocalizedTextSpawnContext(gameObject, position, rotation, parented ? transform : null, text, colour), callback);
        }
    }

}
