// Stand-in for the Unity engine: Transform (the scene tree) and RectTransform (UI rectangles, no layout pass).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Quaternion rot = rotation;
            Engine.SetParent(this, p);
            // Only the world rotation survives reparenting here; Unity also keeps the world
            // position and scale.
            if (worldPositionStays) rotation = rot;
        }
        public Transform root => _parent is null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(_children).GetEnumerator();
        public bool IsChildOf(Transform p) => this == p || (!(_parent is null) && _parent.IsChildOf(p));
        public void SetSiblingIndex(int index)
        {
            if (_parent is null) return;
            List<Transform> list = _parent._children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        /// <summary>Finds a child (inactive ones too) by name, or by a path of names below this one.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part == "") continue;
                if (part == "..") { t = t._parent; if (t is null) return null; continue; }
                t = t._children.Find(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.Normalized(); }
        public Quaternion rotation
        {
            get => _parent is null ? m_LocalRotation : _parent.rotation * m_LocalRotation;
            set => m_LocalRotation = (_parent is null ? value.Normalized() : Quaternion.Inverse(_parent.rotation) * value.Normalized()).Normalized();
        }

        public void Rotate(float x, float y, float z) => Turn(Quaternion.Euler(x, y, z));
        public void Rotate(Vector3 axis, float angle) => Turn(Quaternion.AngleAxis(angle, axis));
        void Turn(Quaternion q) => m_LocalRotation = (m_LocalRotation * q).Normalized();
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchoredPosition;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        /// <summary>
        /// The rectangle in local space: the parent's size times the anchor span, plus sizeDelta. A root
        /// canvas takes the screen's size, as Unity drives it.
        /// </summary>
        public Rect rect
        {
            get
            {
                Vector2 size;
                Canvas canvas = GetComponent<Canvas>();
                // Any root Canvas gets the plain screen size here; Unity divides it by the scale
                // factor, and a world-space canvas keeps its own size.
                if (!(canvas is null) && !(_parent is RectTransform))
                    size = new Vector2(Screen.width, Screen.height);
                else
                {
                    Vector2 p = _parent is RectTransform r ? r.rect.size : Vector2.zero;
                    size = new Vector2(p.x * (m_AnchorMax.x - m_AnchorMin.x), p.y * (m_AnchorMax.y - m_AnchorMin.y)) + m_SizeDelta;
                }
                // The rectangle is always centred, as with a pivot of (0.5, 0.5); Unity offsets it
                // by the pivot.
                return new Rect(-0.5f * size.x, -0.5f * size.y, size.x, size.y);
            }
        }
    }
}
