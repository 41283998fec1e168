/*
 * Opens an addressable UI window through UIWindow.Open, doing nothing when no reference is
 * assigned.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using Peldedex.UI;

public class OpenWindowInteract : MonoBehaviour
{
    [SerializeField] private AssetReferenceGameObject _toOpenWindow;

    public void Interact()
    {
        if(_toOpenWindow != null)
            UIWindow.Open(_toOpenWindow);
    }
}
