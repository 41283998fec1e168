/*
 * Drives one tab of a settings screen. Select colors the label, shows the linked options object,
 * fires the UIButton's OnPressed and may move the UI selection into the content, while Deselect
 * restores the label color and hides the options. Awake has to run before either, since it caches
 * the button and the label's starting color.
 */
using Peldedex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(UIButton))]
public class Tab : MonoBehaviour
{
    [SerializeField] private Color _selectedColor = Color.gray;
    [SerializeField] private TMP_Text _text = null;
    [SerializeField] private GameObject _linkedOptions = null;
    [SerializeField] private GameObject _linkedContent = null;
    [SerializeField] private bool _shouldSelectFirstElement = false;
    
    private UIButton _linkedButton = null;
    private Color _initialColor = Color.white;

    public GameObject LinkedContent => _linkedContent;

    private void Awake()
    {
        _initialColor = _text.color;
        _linkedButton = GetComponent<UIButton>();
    }

    public void Select()
    {
        _text.color = _selectedColor;
        _linkedOptions.SetActive(true);
        _linkedButton.OnPressed?.Invoke();

        // Only a first child carrying a Selectable is chosen; empty content or a first child
        // without one leaves the selection unchanged.
        if (_shouldSelectFirstElement && _linkedContent != null && _linkedContent.transform.childCount > 0 &&
            _linkedContent.transform.GetChild(0).TryGetComponent(out Selectable selectable))
        {
            // Clearing first makes the child get a fresh select even if it was already the
            // selected object.
            if(EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
            selectable.Select();
        }
    }

    public void Deselect()
    {
        _text.color = _initialColor;
        _linkedOptions.SetActive(false);
    }
}
