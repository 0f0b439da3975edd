// Stand-in for Unity's UnityEngine.UI ScrollRect, layout groups, LayoutRebuilder and GraphicRaycaster (the real engine is not available here).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2 }

    public class ScrollRect : UIBehaviour, IScrollHandler
    {

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] float m_ScrollSensitivity = 1f;
        float m_H, m_V = 1f;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }

        RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;
        // How far the content reaches past the view along an axis (0 when it fits).
        float Hidden(int axis) => m_Content == null ? 0f : Mathf.Max(0f, m_Content.rect.size[axis] - ViewRect.rect.size[axis]);

        public float horizontalNormalizedPosition
        {
            get { float h = Hidden(0); return h <= 0f ? m_H : Mathf.Clamp01(-m_Content.anchoredPosition.x / h); }
            set => SetNormalized(0, value);
        }
        public float verticalNormalizedPosition
        {
            get { float h = Hidden(1); return h <= 0f ? m_V : Mathf.Clamp01(1f - m_Content.anchoredPosition.y / h); }
            set => SetNormalized(1, value);
        }
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
        }

        void SetNormalized(int axis, float value)
        {
            value = Mathf.Clamp01(value);
            if (axis == 0) m_H = value; else m_V = value;
            if (m_Content != null)
            {
                var p = m_Content.anchoredPosition;
                float h = Hidden(axis);
                if (axis == 0) p.x = -value * h; else p.y = (1f - value) * h;
                m_Content.anchoredPosition = p;
            }
            if (axis == 1 && m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(value);
        }

        // Layout is not computed here; a rebuild re-applies the scroll position to the content.
        public virtual void Rebuild(CanvasUpdate executing) { if (executing == CanvasUpdate.PostLayout) normalizedPosition = new Vector2(m_H, m_V); }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            float h = Hidden(1);
            // Only the vertical axis scrolls; a horizontal-only view ignores the wheel here, while
            // Unity moves its content along x.
            if (m_Vertical && h > 0f) verticalNormalizedPosition = verticalNormalizedPosition + data.scrollDelta.y * m_ScrollSensitivity / h;
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] int m_ConstraintCount = 2;
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }
    }

    public static class LayoutRebuilder
    {
        // Layout is not computed here (nothing is drawn); scroll views re-apply their position.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (var s in layoutRoot.GetComponentsInParent<ScrollRect>()) s.Rebuild(CanvasUpdate.PostLayout);
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        // Hits are the UI object the host's pointer is over (EngineHost.Click/Hover) and its
        // ancestors below this raycaster that carry a raycast-target Graphic, nearest first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hovered = EventSystem.s_Hovered;
            if (hovered == null || !hovered.activeInHierarchy || !hovered.transform.IsChildOf(transform)) return;
            for (var t = hovered.transform; t != null; t = t.parent)
            {
                // An enabled group with blocksRaycasts off anywhere up to this raycaster cancels
                // every hit; ignoreParentGroups is not honoured, whereas Unity stops checking
                // ancestors past a group that sets it.
                foreach (var g in t.GetComponents<CanvasGroup>()) if (g.enabled && !g.blocksRaycasts) return;
                if (t == transform) break;
            }
            int i = 0;
            for (var t = hovered.transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<Graphic>();
                if (g != null && g.isActiveAndEnabled && g.raycastTarget)
                    resultAppendList.Add(new RaycastResult { gameObject = t.gameObject, module = this, index = i++, screenPosition = eventData.position });
                if (t == transform) break;
            }
        }
    }
}
