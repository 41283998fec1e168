/*
 * Hides a target object whenever this one is disabled, then restores it at end of frame if this
 * object was re-activated in the meantime.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DisableChildOnDisable : MonoBehaviour
{
    [SerializeField]
    private GameObject _toDisable;

    private void OnDisable()
    {
        if (_toDisable.activeSelf)
        {
            _toDisable.SetActive(false);
            // An inactive object cannot run its own coroutine, so a separate runner does the
            // end-of-frame wait.
            CoroutinesForNonBehaviours.StartThisCoroutine(UndoIfEnabledByEndOfFrame());
        }
    }

    private IEnumerator UndoIfEnabledByEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        if (gameObject.activeSelf)
        {
            _toDisable.SetActive(true);
        }
    }

}
