/*
 * Registers every slot in one static list shared by all slots, then points the main FMOD listener
 * at the slot with the highest priority. A slot that starts before the listener exists waits for
 * the listener's creation event. Destroying the active slot re-runs the selection among the slots
 * that remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class FMODListenerSlot : MonoBehaviour
{
    [TooltipAttribute("Higher numbers are higher priority")]
    [SerializeField]
    [Range(0, 10)]
    private int _priority = 0;

    private static List<FMODListenerSlot> _slots = new List<FMODListenerSlot>();

    private void Start()
    {
        if (_slots == null)
        {
            _slots = new List<FMODListenerSlot>();
        }

        _slots.Add(this);

        if (FMODMainListener.Instance == null)
        {
            FMODMainListener.OnListenerCreated += ConnectDelayed;
            return;
        }

        ConnectListener();
    }

    private void ConnectDelayed()
    {
        FMODMainListener.OnListenerCreated -= ConnectDelayed;
        ConnectListener();
    }

    private void ConnectListener()
    {
        if (_slots == null || _slots.Count <= 0)
        {
            FMODMainListener.Instance.SetListenerSlot(null);
            return;
        }

        int priority = 0;

        // The comparison is strictly greater-than, so among equal priorities the slot registered
        // first wins.
        for (int i = 0; i < _slots.Count; i++)
        {
            if (_slots[i]._priority > _slots[priority]._priority)
            {
                priority = i;
            }
        }

        if (FMODMainListener.Instance.Slot != _slots[priority])
        {
            FMODMainListener.Instance.SetListenerSlot(_slots[priority]);
        }
    }

    private void OnDestroy()
    {
        FMODMainListener.OnListenerCreated -= ConnectDelayed;

        _slots.Remove(this);

        // Once the list is null, the ConnectListener call below clears the listener's slot, and
        // the next slot's Start creates a new list.
        if (_slots.Count <= 0)
        {
            _slots = null;
        }

        if (FMODMainListener.Instance != null && FMODMainListener.Instance.Slot == this)
        {
            ConnectListener();
        }
    }
}
