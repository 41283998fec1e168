/*
 * Asks the hub UI controller to open an addressable window together with an NPC dialogue; if no
 * controller is assigned, Start looks up the first one in the scene.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public class OpenWindowHubControllerInteract : MonoBehaviour
{
    [SerializeField] private HubUIController _hubController;
    [SerializeField] private HubDialogue _dialogueNPC;
    [SerializeField] private AssetReferenceGameObject _toOpenWindow;

    void Start()
    {
        if (_hubController == null)
        {
            _hubController = FindObjectOfType<HubUIController>();
        }
    }

    public void Interact()
    {
        _hubController.OpenWindow(_dialogueNPC, _toOpenWindow);
    }
}
