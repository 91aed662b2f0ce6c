// Stand-in for UnityEngine.Transform (Unity engine): the parent/child hierarchy and local/world
// position, rotation and scale (world values composed through the parents on demand).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPositionField;
        private Quaternion localRotationField = Quaternion.identity;
        private Vector3 localScaleField = Vector3.one;

        // ---- Hierarchy ----

        public Transform parent
        {
            get => parentField;
            set => SetParent(value, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentField) return;
            for (Transform t = p; t != null; t = t.parentField)
                if (t == this) return;
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            parentField?.children.Remove(this);
            parentField = p;
            if (p != null)
            {
                p.children.Add(this);
                gameObject.MoveToScene(p.gameObject.scene);
            }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                localScaleField = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive && !isActive) UnityRuntime.DeactivateTree(gameObject);
            else if (!wasActive && isActive) UnityRuntime.ActivateTree(gameObject);
        }

        private static float Div(float a, float b) => b == 0f ? a : a / b;

        // Used when an object is destroyed.
        internal void Detach()
        {
            parentField?.children.Remove(this);
            parentField = null;
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentField != null) t = t.parentField;
                return t;
            }
        }

        public int childCount => children.Count;

        /// <summary>
        /// An index outside 0 to childCount - 1 throws the list's ArgumentOutOfRangeException here,
        /// whereas Unity throws a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        // ---- Local values ----

        public Vector3 localPosition
        {
            get => localPositionField;
            set => localPositionField = value;
        }

        public Quaternion localRotation
        {
            get => localRotationField;
            set => localRotationField = value;
        }

        public Vector3 localScale
        {
            get => localScaleField;
            set => localScaleField = value;
        }

        // ---- World values ----

        public Vector3 position
        {
            get => parentField == null ? localPositionField : parentField.TransformPoint(localPositionField);
            set => localPositionField = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotationField : parentField.rotation * localRotationField;
            set => localRotationField = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale
        {
            // Parent and local scales are multiplied axis by axis and rotations are ignored, so a
            // rotated child under a non-uniformly scaled parent keeps its axes unswapped here,
            // whereas Unity derives lossyScale from the world matrix.
            get => parentField == null ? localScaleField : Vector3.Scale(parentField.lossyScale, localScaleField);
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        // ---- Space conversions ----

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPositionField + localRotationField * Vector3.Scale(localScaleField, p);
            return parentField == null ? local : parentField.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentField == null ? p : parentField.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotationField) * (inParent - localPositionField);
            return new Vector3(Div(v.x, localScaleField.x), Div(v.y, localScaleField.y), Div(v.z, localScaleField.z));
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        // ---- Motion ----

        public void Translate(Vector3 translation) => position += TransformDirection(translation);
    }
}
