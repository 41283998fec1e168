/*
 * Button handler that opens the confirm-settings popup from an addressable reference and hands it
 * the settings window, whose buffered changes that popup then applies. With _prepare set, the
 * asset is loaded by a coroutine at Awake and released on destroy.
 */
using Peldedex.Addressables;
using Peldedex.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class OpenConfirmWindow : MonoBehaviour
{
    [SerializeField] private SettingsWindow _settingsWindow = null;
    [SerializeField] private AssetReferenceGameObject _windowReference;
    [SerializeField] private bool _hideOtherWindows = false;
    [SerializeField] private bool _prepare = true;
    
    private AddressableWrapper<GameObject> _loadedWindow = null;
    
    protected UIButton _uiButton = null;

    protected virtual void Awake()
    {
        // Needs a UIButton on the same object.
        _uiButton = GetComponent<UIButton>();
        
        _uiButton.OnPressed.AddListener(OpenWindow);

        if (_prepare)
        {
            StartCoroutine(PrepareWindow());
        }
    }

    protected virtual void OpenWindow()
    {
        UIWindow.Open(_windowReference, LinkOpenWindow, ECanvasType.Popup, _hideOtherWindows);
    }

    protected void LinkOpenWindow(UIWindow window)
    {
        // A window of any other type is opened without being linked.
        if (window is ConfirmSettingsWindow settingsWindow)
        {
            settingsWindow.Initialize(_settingsWindow);
        }
    }

    private System.Collections.IEnumerator PrepareWindow()
    {
        _loadedWindow = new AddressableWrapper<GameObject>(_windowReference);
        
        yield return AddressableLoadHelper.LoadAddressable(_loadedWindow);
    }

    private void OnDestroy()
    {
        // Releases the asset only when this component started the load and the load produced a
        // result.
        if (_prepare && _loadedWindow != null && _loadedWindow.Result != null)
        {
            AddressableLoadHelper.ReleaseAddressable(_loadedWindow.Result);
        }
    }
}
