// Stand-in for Unity's UnityEngine.UI graphics: Graphic, MaskableGraphic, Image, Text (the real engine is not available here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => (RectTransform)transform;

        // Tints the canvas renderer (not the color property), which draws nothing here.
        internal Color m_RendererColor = Color.white;
        /// <summary>
        /// Duration and both flags are ignored and the tint is set at once; Unity fades over the
        /// duration and keeps the alpha when useAlpha is false.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) => m_RendererColor = targetColor;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] bool m_PreserveAspect;
        Sprite m_OverrideSprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
        public float alphaHitTestMinimumThreshold { get; set; }

        public void SetNativeSize()
        {
            var s = overrideSprite;
            if (s != null) rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class Text : MaskableGraphic, IScreenText
    {
        [SerializeField] string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        string IScreenText.ScreenText => m_Text;
    }
}
