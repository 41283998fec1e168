/*
 * Extensions that measure a RectTransform in another transform's local space and use that measure
 * to scroll a ScrollRect vertically until a target is centred in its viewport.
 */
using UnityEngine;
using UnityEngine.UI;

public static class UIExtensions
{
    /// <summary>
    /// One corner buffer shared by all calls, which avoids allocating an array per call.
    /// </summary>
    private static readonly Vector3[] _corners = new Vector3[4];
    
    public static Bounds TransformBoundsTo(this RectTransform source, Transform target)
    {
        Bounds bounds = new Bounds();
        // A null source yields an empty bounds at the origin.
        if (source != null)
        {
            source.GetWorldCorners(_corners);

            Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            Matrix4x4 matrix = target.worldToLocalMatrix;

            // Each world corner is moved into target-local space, and the min and max over all
            // four give an axis-aligned box.
            for (int j = 0; j < 4; j++)
            {
                Vector3 v = matrix.MultiplyPoint3x4(_corners[j]);
                vMin = Vector3.Min(v, vMin);
                vMax = Vector3.Max(v, vMax);
            }

            bounds = new Bounds(vMin, Vector3.zero);
            bounds.Encapsulate(vMax);
        }

        return bounds;
    }
    
    public static float NormalizeScrollDistance(this ScrollRect scrollRect, int axis, float distance)
    {
        RectTransform viewport = scrollRect.viewport;
        var trm = (viewport != null ? viewport : scrollRect.GetComponent<RectTransform>());
        Rect rect = trm.rect;
        
        Bounds viewBounds = new Bounds(rect.center, rect.size);

        RectTransform content = scrollRect.content;
        
        Bounds contentBounds = content != null ?   content.TransformBoundsTo(trm) : new Bounds();
        
        // E.g. content 1000 tall and a viewport 400 tall leave 600 to scroll, so a distance of 150
        // becomes 0.25.
        float scrollSize = contentBounds.size[axis] - viewBounds.size[axis];
        return distance / scrollSize;
    }

    public static void ScrollToCenter(this ScrollRect scrollRect, RectTransform target)
    {
        RectTransform viewport = scrollRect.viewport;
        RectTransform trm = (viewport != null ? viewport : scrollRect.GetComponent<RectTransform>());
        
        Rect rect = trm.rect;

        Bounds targetBounds = target.TransformBoundsTo(trm);

        // Positive when the target is below the viewport centre; e.g. at position 0.5, with the
        // target 150 below and a range of 600, the result is 0.5 - 0.25 = 0.25, which scrolls
        // down.
        float distance = rect.center.y - targetBounds.center.y;
        float result = scrollRect.verticalNormalizedPosition - scrollRect.NormalizeScrollDistance(1, distance);
        scrollRect.verticalNormalizedPosition = Mathf.Clamp(result, 0, 1);
    }
}
