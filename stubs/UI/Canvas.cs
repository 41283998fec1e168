// Stand-in for Unity's UI-side engine types (UnityEngine): Canvas, CanvasGroup and CanvasRenderer keep what is set.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public int sortingLayerID;
        public string sortingLayerName = "Default";

        public bool isRootCanvas { get { var p = transform.parent; return p == null || p.GetComponentInParent<Canvas>(true) == null; } }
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
        public Color GetColor() => _color;
        public void SetColor(Color color) => _color = color;
        public float GetAlpha() => _color.a;
        public void SetAlpha(float alpha) => _color.a = alpha;
    }
}
