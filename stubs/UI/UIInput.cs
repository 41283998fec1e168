// Stand-in host API for the UI (StandIn.UIInput): what a mouse, a gamepad's UI buttons and the player's eyes do with the
// screen. Pointer events go through the EventSystem and ExecuteEvents as Unity's input module sends them.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
    public static class UIInput
    {
        static UIInput() { Engine.ResetHooks += () => Hovered = null; }

        /// <summary>The object under the pointer since the last click or drag.</summary>
        public static GameObject Hovered { get; private set; }

        static EventSystem Events()
        {
            var es = EventSystem.current;
            if (es == null) Debug.LogWarning("UIInput: no EventSystem is enabled, the UI receives no events.");
            return es;
        }

        static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (var t = go != null ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }

        static void HoverTo(GameObject go, PointerEventData d)
        {
            var before = Chain(Hovered);
            var after = Chain(go);
            foreach (var g in before) if (!after.Contains(g)) ExecuteEvents.Execute(g, d, ExecuteEvents.pointerExitHandler);
            Hovered = go;
            d.pointerEnter = go;
            foreach (var g in after) if (!before.Contains(g)) ExecuteEvents.Execute(g, d, ExecuteEvents.pointerEnterHandler);
        }

        /// <summary>Active, under enabled canvases only, and no CanvasGroup above stops raycasts.</summary>
        public static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool groupsDone = false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Canvas>()) if (!c.enabled) return false;
                if (groupsDone) continue;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.blocksRaycasts) return false;
                    if (g.ignoreParentGroups) groupsDone = true;
                }
            }
            return true;
        }

        /// <summary>Visible: active and enabled, under enabled canvases, with CanvasGroup alpha above zero.</summary>
        public static bool Visible(Graphic g)
        {
            if (g == null || !g.isActiveAndEnabled || g.color.a <= 0f || g.canvasRenderer.GetAlpha() <= 0f) return false;
            bool groupsDone = false;
            for (var t = g.transform; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Canvas>()) if (!c.enabled) return false;
                if (groupsDone) continue;
                foreach (var cg in t.GetComponents<CanvasGroup>())
                {
                    if (!cg.enabled) continue;
                    if (cg.alpha <= 0f) return false;
                    if (cg.ignoreParentGroups) groupsDone = true;
                }
            }
            return true;
        }

        /// <summary>Clicks with the left button: enter, down (which selects), up, click. True if a handler took the
        /// click and, when it is a Selectable, it was interactable.</summary>
        public static bool Click(GameObject target)
        {
            var es = Events();
            if (es == null || !Reachable(target)) return false;
            var d = new PointerEventData(es) { button = PointerEventData.InputButton.Left, eligibleForClick = true, clickCount = 1, clickTime = Time.unscaledTime, rawPointerPress = target };
            HoverTo(target, d);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, d);
            d.pointerPress = ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerDownHandler) ?? clickHandler;
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            if (clickHandler == null || clickHandler != d.pointerPress) return false;
            var sel = clickHandler.GetComponent<Selectable>();
            bool ok = sel == null || sel.IsInteractable();
            d.pointerClick = clickHandler;
            return ExecuteEvents.Execute(clickHandler, d, ExecuteEvents.pointerClickHandler) && ok;
        }
        public static bool Click(Component target) => target != null && Click(target.gameObject);
        /// <summary>Clicks the object of that name, or else the one whose label reads that text (see Find).</summary>
        public static bool Click(string nameOrText) => Click(Find(nameOrText));

        /// <summary>A clickable live object by name, or else by its visible label (case-insensitive); interactable ones first.</summary>
        public static GameObject Find(string nameOrText)
        {
            var handlers = new List<GameObject>();
            foreach (var go in Engine.LiveObjects().OfType<GameObject>())
                if (go.activeInHierarchy && go.name == nameOrText) handlers.Add(ExecuteEvents.GetEventHandler<IPointerClickHandler>(go));
            foreach (var t in Engine.LiveObjects().OfType<TMP_Text>())
                if (Visible(t) && string.Equals(Label(t), nameOrText, System.StringComparison.OrdinalIgnoreCase))
                    handlers.Add(ExecuteEvents.GetEventHandler<IPointerClickHandler>(t.gameObject));
            return handlers.Where(h => h != null && Reachable(h)).OrderBy(h => h.GetComponent<Selectable>() is Selectable s && !s.IsInteractable()).FirstOrDefault();
        }

        /// <summary>Drags from one object and drops on another: begin drag, drag, drop, end drag. True if the drop was handled.</summary>
        public static bool Drag(GameObject from, GameObject to)
        {
            var es = Events();
            if (es == null || !Reachable(from)) return false;
            var d = new PointerEventData(es) { button = PointerEventData.InputButton.Left, rawPointerPress = from };
            HoverTo(from, d);
            d.pointerPress = ExecuteEvents.ExecuteHierarchy(from, d, ExecuteEvents.pointerDownHandler);
            d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(from);
            if (d.pointerDrag == null) return false;
            ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.beginDragHandler);
            ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
            HoverTo(to, d);
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            bool dropped = Reachable(to) && ExecuteEvents.ExecuteHierarchy(to, d, ExecuteEvents.dropHandler) != null;
            ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.endDragHandler);
            return dropped;
        }

        /// <summary>Navigation events to the selected object, as the UI submit, cancel and move inputs send them.</summary>
        public static bool Submit() => Navigate(ExecuteEvents.submitHandler, null);
        public static bool Cancel() => Navigate(ExecuteEvents.cancelHandler, null);
        public static bool Move(MoveDirection dir) => Navigate(ExecuteEvents.moveHandler, dir);
        static bool Navigate<T>(ExecuteEvents.EventFunction<T> f, MoveDirection? dir) where T : IEventSystemHandler
        {
            var es = Events();
            if (es == null || !es.sendNavigationEvents || es.currentSelectedGameObject == null) return false;
            BaseEventData d = dir is MoveDirection m
                ? new AxisEventData(es) { moveDir = m, moveVector = m switch { MoveDirection.Left => Vector2.left, MoveDirection.Right => Vector2.right, MoveDirection.Up => Vector2.up, _ => Vector2.down } }
                : new BaseEventData(es);
            return ExecuteEvents.Execute(es.currentSelectedGameObject, d, f);
        }

        /// <summary>Types into an input field: selects it, sets the text and, with submit, presses enter.</summary>
        public static bool Type(TMP_InputField field, string text, bool submit = true)
        {
            if (field == null || !field.IsActive() || !field.IsInteractable() || field.readOnly) return false;
            field.Select();
            field.ActivateInputField();
            field.text = text;
            if (submit) field.OnSubmit(new BaseEventData(EventSystem.current));
            return true;
        }

        static string Label(TMP_Text t)
        {
            var s = t.GetParsedText();
            if (t.maxVisibleCharacters >= 0 && s.Length > t.maxVisibleCharacters) s = s.Substring(0, t.maxVisibleCharacters);
            return s.Replace("\r", "").Replace("\n", " / ").Trim();
        }

        /// <summary>What the screen shows: the visible texts of the enabled root canvases (lowest sorting order first, in
        /// hierarchy order), then world-space texts. Clickable labels are [bracketed]; the selected one is marked with '>'.</summary>
        public static List<string> Look()
        {
            var lines = new List<string>();
            var es = EventSystem.current;
            void Add(TMP_Text t)
            {
                var s = Label(t);
                if (s.Length == 0 || !Visible(t)) return;
                var h = ExecuteEvents.GetEventHandler<IPointerClickHandler>(t.gameObject);
                if (h != null && Reachable(h) && (h.GetComponent<Selectable>() is not Selectable sel || sel.IsInteractable())) s = "[" + s + "]";
                if (es != null && es.currentSelectedGameObject != null && t.transform.IsChildOf(es.currentSelectedGameObject.transform)) s = "> " + s;
                lines.Add(s);
            }
            void Walk(Transform tr)
            {
                if (!tr.gameObject.activeInHierarchy) return;
                foreach (var t in tr.GetComponents<TMP_Text>()) Add(t);
                foreach (Transform child in tr) Walk(child);
            }
            foreach (var c in Engine.LiveObjects().OfType<Canvas>().Where(c => c.isActiveAndEnabled && c.isRootCanvas).OrderBy(c => c.sortingOrder))
                Walk(c.transform);
            foreach (var t in Engine.LiveObjects().OfType<TextMeshPro>())
                if (t.GetComponentInParent<Canvas>(true) == null) Add(t);
            return lines;
        }
    }
}
