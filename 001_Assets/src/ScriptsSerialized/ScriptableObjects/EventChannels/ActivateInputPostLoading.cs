/*
 * Sets the chosen input type on InputDistributor only once SceneLoader reports no load in
 * progress.
 */
using System.Collections;
using UnityEngine;

public class ActivateInputPostLoading : MonoBehaviour
{
    [SerializeField] private EInputType _inputType;

    private IEnumerator Start()
    {
        yield return new WaitUntil(() => SceneLoader.CurrentLoadingState == EInitializationStep.Null || SceneLoader.CurrentLoadingState == EInitializationStep.Complete);
        // After skipping one frame, the state is checked again so that a load starting right after
        // the first check still delays the switch.
        yield return null;
        yield return new WaitUntil(() => SceneLoader.CurrentLoadingState == EInitializationStep.Null || SceneLoader.CurrentLoadingState == EInitializationStep.Complete);

        InputDistributor.Instance.SetInputs(_inputType);
    }
}
