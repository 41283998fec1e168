// Stand-in for Unity's UI-side engine types (UnityEngine): Canvas, CanvasGroup and CanvasRenderer keep what is set.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public int sortingLayerID;
        public string sortingLayerName = "Default";
        public bool overrideSorting;
        public float scaleFactor = 1f;

        public bool isRootCanvas { get { var p = transform.parent; return p == null || p.GetComponentInParent<Canvas>(true) == null; } }
        public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p != null) c = p; } return c; } }
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public sealed class CanvasRenderer : Component
    {
        Color _color = Color.white;
        public bool cull;
        public Color GetColor() => _color;
        public void SetColor(Color color) => _color = color;
        public float GetAlpha() => _color.a;
        public void SetAlpha(float alpha) => _color.a = alpha;
    }
}
