using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Extension methods on engine types: scrolling a list to an item, clearing a parent, adding a
/// component once.
/// </summary>
public static class UnityExtensions
{
    /// <summary>
    /// Scrolls so the target's centre sits in the middle of the viewport, as far as the content
    /// allows (the normalized positions are clamped to 0..1). A duration above 0 moves there
    /// over that many unscaled seconds; 0 jumps.
    /// </summary>
    public static void ScrollToCenter(this ScrollRect scrollRect, RectTransform target, float duration = 0.2f)
    {
        if (scrollRect == null || target == null || scrollRect.content == null)
        {
            return;
        }
        RectTransform content = scrollRect.content;
        RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
        Rect contentRect = content.rect;
        Rect viewRect = viewport.rect;
        Vector3 targetCenter = content.InverseTransformPoint(target.TransformPoint(target.rect.center));

        Vector2 normalized = new Vector2(scrollRect.horizontalNormalizedPosition, scrollRect.verticalNormalizedPosition);
        if (scrollRect.horizontal && contentRect.width > viewRect.width)
        {
            float fromLeft = targetCenter.x - contentRect.xMin;
            normalized.x = Mathf.Clamp01((fromLeft - viewRect.width / 2f) / (contentRect.width - viewRect.width));
        }
        if (scrollRect.vertical && contentRect.height > viewRect.height)
        {
            // Vertical position 1 is the top of the content.
            float fromTop = contentRect.yMax - targetCenter.y;
            normalized.y = 1f - Mathf.Clamp01((fromTop - viewRect.height / 2f) / (contentRect.height - viewRect.height));
        }

        if (duration <= 0f || !scrollRect.isActiveAndEnabled)
        {
            scrollRect.horizontalNormalizedPosition = normalized.x;
            scrollRect.verticalNormalizedPosition = normalized.y;
            return;
        }
        scrollRect.StartCoroutine(ScrollOverTime(scrollRect, normalized, duration));
    }

    private static IEnumerator ScrollOverTime(ScrollRect scrollRect, Vector2 target, float duration)
    {
        Vector2 start = new Vector2(scrollRect.horizontalNormalizedPosition, scrollRect.verticalNormalizedPosition);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            Vector2 position = Vector2.Lerp(start, target, t);
            scrollRect.horizontalNormalizedPosition = position.x;
            scrollRect.verticalNormalizedPosition = position.y;
            yield return null;
        }
    }

    /// <summary>
    /// Destroys every child object; like any Destroy this takes effect at the end of the frame.
    /// </summary>
    public static void DestroyAllChildren(this Transform parent)
    {
        if (parent == null)
        {
            return;
        }
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Object.Destroy(parent.GetChild(i).gameObject);
        }
    }

    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            component = gameObject.AddComponent<T>();
        }
        return component;
    }
}
