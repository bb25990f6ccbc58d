// A stand-in for the Unity engine (no engine on these machines): the Transform hierarchy. Local
// position, rotation and scale are stored; world values are worked out through the parent chain.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component
    {
        internal Transform Parent;
        internal readonly List<Transform> Children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => Parent == null ? _localPosition : Parent.TransformPoint(_localPosition);
            set => _localPosition = Parent == null ? value : Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => Parent == null ? _localRotation : Parent.rotation * _localRotation;
            set => _localRotation = Parent == null ? value : Quaternion.Inverse(Parent.rotation) * value;
        }

        public Vector3 forward => Quaternion.Rotate(rotation, Vector3.forward);
        public Vector3 right => Quaternion.Rotate(rotation, Vector3.right);
        public int childCount => Children.Count;

        /// <summary>The product of the scales up the chain; exact unless a rotated parent scales unevenly.</summary>
        internal Vector3 LossyScale => Parent == null ? _localScale : Vector3.Scale(Parent.LossyScale, _localScale);

        public Transform GetChild(int index) => Children[index];

        /// <summary>A direct child by name, or a path of names separated by '/'; inactive children count.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.Children)
                {
                    if (child.gameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 inParent = _localPosition + Quaternion.Rotate(_localRotation, Vector3.Scale(_localScale, position));
            return Parent == null ? inParent : Parent.TransformPoint(inParent);
        }

        /// <summary>Divides by the scale, so a zero scale gives non-finite values (the client checks for them).</summary>
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 inParent = Parent == null ? position : Parent.InverseTransformPoint(position);
            Vector3 unrotated = Quaternion.Rotate(Quaternion.Inverse(_localRotation), inParent - _localPosition);
            return new Vector3(unrotated.x / _localScale.x, unrotated.y / _localScale.y, unrotated.z / _localScale.z);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);

        public void SetAsLastSibling()
        {
            if (Parent == null) return;
            Parent.Children.Remove(this);
            Parent.Children.Add(this);
        }

        /// <summary>
        /// With worldPositionStays false the local values are kept; with true the world pose is kept.
        /// Moving under an inactive parent (or out of one) sends OnDisable (or Awake/OnEnable).
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (Transform up = parent; up != null; up = up.Parent)
            {
                if (up == this) return;
            }

            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = LossyScale;
            Detach();
            Parent = parent;
            parent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.LossyScale;
                _localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
            gameObject.ActivationChanged(wasActive);
        }

        internal void Detach()
        {
            Parent?.Children.Remove(this);
            Parent = null;
        }

        /// <summary>Takes the place of the replaced Transform: same parent slot, children and local pose.</summary>
        internal void TakeOver(Transform old)
        {
            old.CopyPoseTo(this);
            Parent = old.Parent;
            if (Parent != null) Parent.Children[Parent.Children.IndexOf(old)] = this;
            Children.AddRange(old.Children);
            foreach (Transform child in Children) child.Parent = this;
            old.Children.Clear();
            old.Parent = null;
        }

        internal virtual void CopyPoseTo(Transform target)
        {
            target._localPosition = _localPosition;
            target._localRotation = _localRotation;
            target._localScale = _localScale;
        }
    }

    /// <summary>Layout data only: the stand-in lays out no UI.</summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        internal override void CopyPoseTo(Transform target)
        {
            base.CopyPoseTo(target);
            if (target is RectTransform rect)
            {
                rect.anchorMin = anchorMin;
                rect.anchorMax = anchorMax;
                rect.pivot = pivot;
                rect.anchoredPosition = anchoredPosition;
                rect.sizeDelta = sizeDelta;
            }
        }
    }
}
