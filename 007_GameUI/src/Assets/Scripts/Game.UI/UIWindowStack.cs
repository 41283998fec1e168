/*
 * Keeps a stack of UI windows spawned from addressable prefabs and opens and closes them through
 * coroutines on this component. OpenWindow instantiates the prefab under the canvas picked by type
 * and pushes it, optionally hiding visible windows below. It then runs the callbacks, an
 * overridable wait, the open animation and the opened events. CloseTopWindow pops the top window,
 * unhides the rest, plays its close animation, raises the closed events and releases the instance.
 * While the shared _modifyingStack flag is set, a second open or close logs a warning and aborts
 * rather than queueing.
 */
using System.Collections;
using System.Collections.Generic;
using Peldedex.Addressables;
using Peldedex.Logs;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Peldedex.UI
{
    public class UIWindowStack : MonoBehaviour
    {
        public delegate void WindowStackEvent(UIWindow window);
        public WindowStackEvent OnWindowOpenRequest;
        public WindowStackEvent OnWindowOpened;
        public WindowStackEvent OnWindowClosed;
        public WindowStackEvent OnLastWindowClosed;
        /// <summary>
        /// Set while a coroutine changes the stack; an open clears it once the window is pushed,
        /// before its animation, so new requests can start while a window animates in.
        /// </summary>
        protected bool _modifyingStack = false;
        protected Stack<UIWindow> _windowStack = new Stack<UIWindow>();
        /// <summary>
        /// Null when the stack is empty.
        /// </summary>
        public UIWindow TopWindow => _windowStack.TryPeek(out var topWindow) ? topWindow : null;

        public void OpenWindow(AssetReferenceGameObject windowRef, WindowStackEvent openedCallback, WindowStackEvent beforeOpenedCallback, ECanvasType canvasType = ECanvasType.Main, bool hideActiveWindows = true)
        {
            // Unity cannot start a coroutine on an inactive object, so the request is silently
            // dropped.
            if (!gameObject.activeSelf)
            {
                return;
            }

            StartCoroutine(OpenWindowAsync(windowRef, openedCallback, beforeOpenedCallback, canvasType, hideActiveWindows));
        }

        private IEnumerator OpenWindowAsync(AssetReferenceGameObject windowRef, WindowStackEvent openedCallback, WindowStackEvent beforeOpenedCallback, ECanvasType canvasType, bool hideActiveWindows)
        {
            if (_modifyingStack)
            {
                //being lazy here., just prevent calls to open a bunch of windows
                this.PostWarning("Attempting to open a window while the window stack is being modified, aborting");
                yield break;
            }

            _modifyingStack = true;
            //get the canvas to open the window on
            var canvas = UICanvas.GetCanvas(canvasType);

            //instantiate the window object
            var windowRefWrapper = new AddressableWrapper<GameObject>(windowRef);
            yield return AddressableLoadHelper.InstantiateAddressable(windowRefWrapper, canvas.transform, false);
            // Result is read only after the instantiate yield above has completed.
            var windowGameObject = windowRefWrapper.Result;
            var windowComp = windowGameObject.GetComponent<UIWindow>();
            //invalid window, release the spawned object
            if (windowComp != null)
            {
                AddToStack(windowComp, hideActiveWindows);
            }
            else
            {
                this.PostWarning("The game object spawned does not have a UIWindow component, destroying it");
                AddressableLoadHelper.ReleaseAddressableInstance(windowGameObject);
                _modifyingStack = false;
                yield break;
            }

            _modifyingStack = false;

            // The caller's callback runs before the stack-wide request event, and both run before
            // the window is allowed to open.
            beforeOpenedCallback?.Invoke(windowComp);
            OnWindowOpenRequest?.Invoke(windowComp);
            
            // The default returns at once; subclasses can delay the open animation here.
            yield return WaitForWindowOpenAllowed();

            yield return windowComp.OpenAnimation();
            windowComp.OpenComplete();

            openedCallback?.Invoke(windowComp);
            OnWindowOpened?.Invoke(windowComp);
        }

        protected virtual IEnumerator WaitForWindowOpenAllowed()
        {
            yield break;
        }
        
        public void AddToStack(UIWindow addedWindow, bool hideActiveWindows = true)
        {
            // Each visible window already stacked is told which window covers it; null and already
            // hidden entries are skipped.
            if (hideActiveWindows)
            {
                foreach (var windowInStack in _windowStack)
                {
                    if (windowInStack == null || windowInStack.IsHidden)
                    {
                        continue;
                    }

                    windowInStack.Hide(addedWindow);
                }
            }

            // Going from empty to one window runs the subclass hook, paired with
            // UnassignStackClearingEvents when the last window closes.
            if (_windowStack.Count == 0)
            {
                AssignStackClearingEvents();
            }
            _windowStack.Push(addedWindow);
        }

        protected virtual void AssignStackClearingEvents()
        {
        }

        /// <summary>
        /// Closes only if the caller is still on top; a window that has since been covered gets
        /// false and nothing happens.
        /// </summary>
        public bool TryBackIfTopWindow(UIWindow topWindow)
        {
            if (TopWindow == topWindow)
            {
                CloseTopWindow();
                return true;
            }

            return false;
        }

        public void CloseTopWindow()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            StartCoroutine(CloseTopWindowAsync());
        }

        private IEnumerator CloseTopWindowAsync()
        {
            if (_modifyingStack)
            {
                //being lazy here., just prevent calls to close a bunch of windows
                this.PostWarning("Attempting to close a window while the window stack is being modified, aborting");
                yield break;
            }

            _modifyingStack = true;

            //cant close window if no windows in stack
            if (_windowStack.Count > 0)
            {
                // Popped before the animation, so TopWindow already reports the next window while
                // this one animates out.
                var topWindow = _windowStack.Pop();
                // Every remaining window is given the closing window, not only the ones it hid.
                UnhideStackedWindows(topWindow);

                yield return topWindow.CloseAnimation();

                OnWindowClosed?.Invoke(topWindow);

                //stack no longer has windows
                if (_windowStack.Count == 0)
                {
                    UnassignStackClearingEvents();
                    OnLastWindowClosed?.Invoke(topWindow);
                }

                // Released last, after the closed events, so handlers still receive a live window.
                AddressableLoadHelper.ReleaseAddressableInstance(topWindow.gameObject);
            }

            _modifyingStack = false;
        }

        protected virtual void UnassignStackClearingEvents()
        {
        }

        /// <summary>
        /// Only drops references: windows are not closed, released or unhidden, and the
        /// stack-clearing hook is not called.
        /// </summary>
        protected void ClearStack()
        {
            //we dont do anything here, since these windows are objects we dont have a say in, we can just clear them and hope for the best
            _windowStack.Clear();
        }

        private void UnhideStackedWindows(UIWindow topWindow)
        {
            foreach (var windowInStack in _windowStack)
            {
                windowInStack.Unhide(topWindow);
            }
        }

        /// <summary>
        /// True while an open or close is running; an open stops counting once its window is
        /// pushed.
        /// </summary>
        public bool HasOperation()
        {
            return _modifyingStack;
        }
    }
}
