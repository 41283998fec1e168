/*
 * Keeps a static registry from canvas type to canvas, filled in Awake and cleared in OnDestroy, so
 * code can find a canvas or its window stack by type alone.
 */
using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;

namespace Peldedex.UI
{
    public enum ECanvasType
    {
        Invalid = 0,
        Main = 1,
        LevelUp = 2,
        Tutorial = 3,
        Popup = 4,
        /// <summary>
        /// These aliases share Main's value, so a canvas set to any of them registers under Main's
        /// key.
        /// </summary>
        Root = Main,
        Screen = Main,
        MainStack = Main,
    }

    /// <summary>
    ///     A canvas windows of one <see cref="ECanvasType"/> are spawned on, with the window stack that tracks them (several canvases may share a stack)
    /// </summary>
    public class UICanvas : MonoBehaviour
    {
        [SerializeField] private ECanvasType _canvasType = ECanvasType.Main;
        [SerializeField] private UIWindowStack _windowStack;

        public UIWindowStack WindowStack => _windowStack;

        /// <summary>
        /// Holds at most one canvas per type, and lasts for the whole process.
        /// </summary>
        private static readonly Dictionary<ECanvasType, UICanvas> _canvases = new Dictionary<ECanvasType, UICanvas>();

        public static UICanvas GetCanvas(ECanvasType canvasType)
        {
            return _canvases.TryGetValue(canvasType, out var canvas) ? canvas : null;
        }

        public static UIWindowStack GetCanvasWindowStack(ECanvasType canvasType)
        {
            var canvas = GetCanvas(canvasType);
            return canvas != null ? canvas._windowStack : null;
        }

        private void Awake()
        {
            // The last canvas to wake wins. Unity's null check skips the warning when the earlier
            // entry's object was already destroyed.
            if (_canvases.TryGetValue(_canvasType, out var registered) && registered != null)
            {
                this.PostWarning($"A canvas of type {_canvasType} is already registered, replacing it");
            }

            _canvases[_canvasType] = this;
        }

        private void OnDestroy()
        {
            // Removes the entry only if it still points here, so destroying a replaced canvas
            // leaves its successor registered.
            if (_canvases.TryGetValue(_canvasType, out var registered) && registered == this)
            {
                _canvases.Remove(_canvasType);
            }
        }
    }
}
