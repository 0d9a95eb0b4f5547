// Stand-in for UnityEngine.Transform and RectTransform: parent and children in sibling order, local
// position / rotation / scale and the world values derived from them; a RectTransform keeps anchors,
// pivot and size as data and works out its rect from its parent's.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentInternal;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentInternal;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentInternal != null) t = t.parentInternal;
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        /// <summary>
        /// Compares the name against direct children only, so a path such as "a/b" finds nothing in
        /// this stub, unlike Unity, which follows each segment down the hierarchy.
        /// </summary>
        public Transform Find(string name)
        {
            foreach (Transform child in children)
            {
                if (child.name == name) return child;
            }
            return null;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentInternal) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            bool wasActive = gameObjectInternal.activeInHierarchy;
            if (parentInternal != null) parentInternal.children.Remove(this);
            else Scenes.RemoveRoot(gameObjectInternal);
            parentInternal = newParent;
            if (newParent != null) newParent.children.Add(this);
            else Scenes.AddRoot(gameObjectInternal, Scenes.SceneForNewObjects);
            // With worldPositionStays, only position and rotation are restored here and localScale
            // is kept, unlike Unity, which also adjusts localScale to keep the world scale.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            bool isActive = gameObjectInternal.activeInHierarchy;
            if (!wasActive && isActive) Engine.Activate(gameObjectInternal);
            else if (wasActive && !isActive) Engine.Deactivate(gameObjectInternal);
        }

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place in this stub, unlike Unity, which reorders the scene's
            // root objects.
            if (parentInternal == null) return;
            parentInternal.children.Remove(this);
            parentInternal.children.Insert(Mathf.Clamp(index, 0, parentInternal.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 position
        {
            get => parentInternal == null ? localPosition : parentInternal.TransformPoint(localPosition);
            set => localPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentInternal == null ? localRotation : parentInternal.rotation * localRotation;
            set => localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => parentInternal == null ? localScale : Vector3.Scale(parentInternal.lossyScale, localScale);

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentInternal == null ? p : parentInternal.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentInternal == null ? point : parentInternal.InverseTransformPoint(point);
            Vector3 local = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Divide(local.x, localScale.x), Divide(local.y, localScale.y), Divide(local.z, localScale.z));
        }

        private static float Divide(float value, float scale) => scale == 0f ? 0f : value / scale;

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

        /// <summary>Moves along the object's own axes, as Unity does by default.</summary>
        public void Translate(Vector3 translation) => position += rotation * translation;

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
            parentInternal = other.parentInternal;
            if (parentInternal != null) parentInternal.children[parentInternal.children.IndexOf(other)] = this;
            children.AddRange(other.children);
            foreach (Transform child in children) child.parentInternal = this;
        }
    }

    /// <summary>Position, size and anchors of a UI element. No layout pass runs; values stay as set.</summary>
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Only Horizontal exists here, unlike Unity, which also has Vertical.
        /// </summary>
        public enum Axis { Horizontal = 0 }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        private Rect ParentRect => parentInternal is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>The point in the parent's space that anchoredPosition is measured from.</summary>
        private Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                Vector2 min = p.position + Vector2.Scale(p.size, anchorMin);
                Vector2 max = p.position + Vector2.Scale(p.size, anchorMax);
                return min + Vector2.Scale(max - min, pivot);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set => localPosition = new Vector3(value.x + AnchorReference.x, value.y + AnchorReference.y, localPosition.z);
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta + Vector2.Scale(ParentRect.size, anchorMax - anchorMin);
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 s = sizeDelta;
            int i = (int)axis;
            s[i] = size - ParentRect.size[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = s;
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
