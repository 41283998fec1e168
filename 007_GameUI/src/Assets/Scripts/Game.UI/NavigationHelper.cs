/*
 * Runs each frame to keep the event system's selection alive during controller navigation. A
 * selected, active object is remembered. When the selection is gone or inactive, it selects the
 * first child of the newest tab selection's current tab content, or else reselects the remembered
 * object. Tab selections form a stack that other code pushes and pops.
 */
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Peldedex.UI
{
    /// <summary>
    ///     Keeps controller navigation going: when the selection is lost while navigating, selects the first element of the
    ///     newest tab selection's current tab, or else the last selected element again
    /// </summary>
    public class NavigationHelper : MonoBehaviour
    {
        public static NavigationHelper Instance { get; private set; }

        private readonly List<TabSelection> _tabSelections = new List<TabSelection>();
        private GameObject _lastSelected;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                this.PostWarning("NavigationHelper instance already existed, self destructing this script.");
                // Only the component is destroyed; its object stays.
                Destroy(this);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return;
            }

            var selected = eventSystem.currentSelectedGameObject;
            if (selected != null && selected.activeInHierarchy)
            {
                _lastSelected = selected;
                return;
            }

            // Nothing is restored while the player is not navigating, so pointer use can leave
            // nothing selected.
            if (InputDistributor.Instance == null || !InputDistributor.Instance.IsNavigating)
            {
                return;
            }

            if (_tabSelections.Count > 0)
            {
                var content = _tabSelections[_tabSelections.Count - 1].CurrentTab.LinkedContent;
                // If the tab content has no children, nothing is selected, and the remembered
                // object is not tried either.
                if (content != null && content.transform.childCount > 0)
                {
                    eventSystem.SetSelectedGameObject(content.transform.GetChild(0).gameObject);
                }
            }
            else if (_lastSelected != null && _lastSelected.activeInHierarchy)
            {
                eventSystem.SetSelectedGameObject(_lastSelected);
            }
        }

        public void AddTabSelection(TabSelection tabSelection)
        {
            _tabSelections.Add(tabSelection);
        }

        /// <summary>
        /// Always pops the newest entry, whichever caller asks, so adds and removes must pair in
        /// reverse order.
        /// </summary>
        public void RemoveTabSelection()
        {
            if (_tabSelections.Count > 0)
            {
                _tabSelections.RemoveAt(_tabSelections.Count - 1);
            }
        }
    }
}
