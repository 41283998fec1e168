/*
 * Keeps one persistent FMOD StudioListener whose transform copies the chosen slot's position and
 * rotation every frame. Start raises the static OnListenerCreated event so that slots which
 * started earlier can connect.
 */
using Peldedex.Logs;
using UnityEngine;
using FMODUnity;

[RequireComponent(typeof(StudioListener))]
public class FMODMainListener : MonoBehaviour
{
    public static FMODMainListener Instance;

    public delegate void OnListenerCreatedEvent();
    public static OnListenerCreatedEvent OnListenerCreated;

    public FMODListenerSlot Slot { get; private set; }

    private StudioListener _listener;

    private void Awake()
    {
        if(Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            _listener = GetComponent<StudioListener>();
        }
        else
        {
            Log.PostWarning($"Attempted to create a second instance of FMODMainListener");

            Destroy(gameObject);
        }
    }

    private void Start()
    {
        OnListenerCreated?.Invoke();
    }

    private void Update()
    {
        if (Slot != null)
        {
            // With no slot set, the listener stays wherever it was last moved.
            transform.SetPositionAndRotation(Slot.transform.position, Slot.transform.rotation);
        }
    }

    public void SetListenerSlot(FMODListenerSlot slot)
    {
        Slot = slot;
    }

    private void OnDestroy()
    {
        if (_listener != null)
            _listener.enabled = false;
        // Clears every subscriber, not only this object's, so slots still waiting are no longer
        // notified.
        OnListenerCreated = null;

        if (Instance == this)
        {
            Instance = null;
        }
    }
}
