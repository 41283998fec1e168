/*
 * Resets every rebinder in the serialized list to its default binding, in list order; an empty
 * list does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResetControllerInput : MonoBehaviour
{
    [SerializeField] private List<InputRebinderInfo> _inputRebinders = new();

    public void ResetInputRebinders()
    {
        foreach (var rebinderInfo in _inputRebinders)
        {
            rebinderInfo.ResetToDefault();
        }
    }
}
