// Stand-in for Unity's UnityEngine.Transform and RectTransform (the real engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(m_Children).GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || m_Parent == p) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; SetLossyScale(scale); }
            if (p != null && gameObject.m_Scene != p.gameObject.m_Scene) gameObject.SetSceneRecursive(p.gameObject.m_Scene);
            Engine.Refresh(gameObject);
        }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }

        /// <summary>
        /// A root object keeps its place; Unity also reorders root objects within their scene.
        /// </summary>
        public void SetAsLastSibling() { if (m_Parent == null) return; m_Parent.m_Children.Remove(this); m_Parent.m_Children.Add(this); }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_Parent == null ? _localScale : Vector3.Scale(m_Parent.lossyScale, _localScale);
        void SetLossyScale(Vector3 s)
        {
            var ps = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
            _localScale = new Vector3(ps.x == 0 ? s.x : s.x / ps.x, ps.y == 0 ? s.y : s.y / ps.y, ps.z == 0 ? s.z : s.z / ps.z);
        }

        public Vector3 position
        {
            get => m_Parent == null ? _localPosition : m_Parent.TransformPoint(_localPosition);
            set => _localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? _localRotation : m_Parent.rotation * _localRotation;
            set => _localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void LookAt(Vector3 target) => LookAt(target, Vector3.up);
        public void LookAt(Vector3 target, Vector3 worldUp) { var d = target - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }
        public void LookAt(Transform target) => LookAt(target.position);

        internal void CopyLocal(Transform from) { _localPosition = from._localPosition; _localRotation = from._localRotation; _localScale = from._localScale; }
    }

    public sealed class RectTransform : Transform
    {
        internal void CopyRect(RectTransform f) { pivot = f.pivot; sizeDelta = f.sizeDelta; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// Read and written as the local position, as no anchors exist; in Unity it is the pivot's
        /// offset from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        /// <summary>
        /// Sized by sizeDelta alone; in Unity the rect also spans the distance between the anchors,
        /// so the two differ for stretched anchors.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

    }
}
