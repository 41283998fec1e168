/*
 * Toggles two lists of GameObjects while at least one non-trigger collider on a chosen layer
 * overlaps this trigger: on entry the disable list is turned off and the enable list on, and exit
 * reverses that. Overlapping colliders are tracked in a list so only the first entry and the last
 * exit switch anything. Switching can be deferred to the next beat reported by PaceController; a
 * pending deferred switch is stopped before a new one starts, so a quick enter then exit resolves
 * to the later one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class ActivateObjectWhileInside : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> _objectsToEnable;
    [SerializeField]
    private List<GameObject> _objectsToDisable;
    [SerializeField]
    private LayerMask _layerMask;
    [SerializeField]
    private bool _waitForNextBeat = true;
    [SerializeField]
    private bool _disableInstead;

    private List<Collider2D> _collidersInside = new();
    private Coroutine _delayedActivationChangeRoutine;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.isTrigger)
        {
            return;
        }

        if(!IsContainedInMask(collision.transform.gameObject.layer, _layerMask))
        {
            return;
        }

        _collidersInside.Add(collision);

        // Already occupied, so the objects are already switched or a switch is pending.
        if(_collidersInside.Count > 1)
        {
            return;
        }

        if(_waitForNextBeat)
        {
            if(_delayedActivationChangeRoutine != null)
            {
                StopCoroutine(_delayedActivationChangeRoutine);
            }

            _delayedActivationChangeRoutine = StartCoroutine(DelayedEnter());
        }
        else
        {
            EnterImmediate();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Only colliders that passed the enter filters are tracked, so other exits are ignored
        // here.
        if(!_collidersInside.Contains(collision))
        {
            return;
        }

        _collidersInside.Remove(collision);

        if(_collidersInside.Count > 0)
        {
            return;
        }

        if(_waitForNextBeat)
        {
            if(_delayedActivationChangeRoutine != null)
            {
                StopCoroutine(_delayedActivationChangeRoutine);
            }

            _delayedActivationChangeRoutine = StartCoroutine(DelayedExit());
        }
        else
        {
            ExitImmediate();
        }
    }

    private IEnumerator DelayedEnter()
    {
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute);
        EnterImmediate();
        _delayedActivationChangeRoutine = null;
    }

    private IEnumerator DelayedExit()
    {
        yield return new WaitForSeconds(PaceController.Instance.TimeToNextBeatAbsolute);
        ExitImmediate();
        _delayedActivationChangeRoutine = null;
    }

    private void EnterImmediate()
    {
        foreach(var item in _objectsToDisable)
        {
            item.SetActive(false);
        }

        foreach(var item in _objectsToEnable)
        {
            item.SetActive(true);
        }
    }

    private void ExitImmediate()
    {
        foreach(var item in _objectsToDisable)
        {
            item.SetActive(true);
        }

        foreach(var item in _objectsToEnable)
        {
            item.SetActive(false);
        }
    }

    private bool IsContainedInMask(int layer, LayerMask mask)
    {
        // True when the layer's bit is already set in the mask, e.g. layer 8 with a mask holding
        // bit value 256 ORs to the same mask.
        if (mask == (mask | 1 << layer)) return true;
        else return false;
    }
}
