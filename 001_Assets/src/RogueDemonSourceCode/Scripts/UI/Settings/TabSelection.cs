/*
 * Moves the selection through a serialized list of tabs when left or right move input fires, and
 * wraps around at both ends. Start subscribes to the input events and selects the initial tab, and
 * OnDestroy unsubscribes. Enabling and disabling the component adds it to and removes it from the
 * navigation helper.
 */
using System.Collections.Generic;
using Peldedex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabSelection : MonoBehaviour
{
    [SerializeField] private List<Tab> _tabs = new();
    [SerializeField] private int _initialIndex = 0;
    [SerializeField] private UIWindow _linkedWindow = null;
    
    /// <summary>
    /// Stays -1 until Start runs, so reading CurrentTab before then throws an out-of-range
    /// exception.
    /// </summary>
    private int _selectedIndex = -1;
    
    public Tab CurrentTab => _tabs[_selectedIndex];

    private void Start()
    {
        if (InputDistributor.Instance != null)
        {
            InputDistributor.Instance.OnMoveLeftPerformed += SelectPrevious;
            InputDistributor.Instance.OnMoveRightPerformed += SelectNext;
        }
        
        _selectedIndex = _initialIndex;
        Select(_selectedIndex);
    }

    private void OnEnable()
    {
        if (NavigationHelper.Instance != null)
        {
            NavigationHelper.Instance.AddTabSelection(this);
        }
    }

    private void OnDisable()
    {
        if (NavigationHelper.Instance != null)
        {
            NavigationHelper.Instance.RemoveTabSelection();
        }
    }

    private void OnDestroy()
    {
        if (InputDistributor.Instance != null)
        {
            InputDistributor.Instance.OnMoveLeftPerformed -= SelectPrevious;
            InputDistributor.Instance.OnMoveRightPerformed -= SelectNext;
        }
    }

    private void Select(int index)
    {
        _tabs[index].Select();
    }

    private void Deselect(int index)
    {
        _tabs[index].Deselect();
    }

    private void SelectNext()
    {
        ChangeSelection(1);
    }
    
    private void SelectPrevious()
    {
        ChangeSelection(-1);
    }
    
    private void ChangeSelection(int diff)
    {
        // When a window is linked, input is ignored unless that window is at the top of the popup
        // stack.
        if (_linkedWindow != null && UICanvas.GetCanvasWindowStack(ECanvasType.Popup).TopWindow != _linkedWindow)
            return;

        Deselect(_selectedIndex);

        // C# % keeps the sign of the left operand. With 3 tabs, index 0 and diff -1, the result is
        // -1, and the next step turns it into 2.
        _selectedIndex = (_selectedIndex + diff) % _tabs.Count;

        if (_selectedIndex < 0)
        {
            _selectedIndex += _tabs.Count;
        }

        Select(_selectedIndex);
    }

    public void SelectCurrentTab()
    {
        _tabs[_selectedIndex].Select();
    }
}
