// Stand-in for Unity's Transform and RectTransform: a parent chain with local position,
// rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parent_ref;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 local_position;
		Quaternion local_rotation = Quaternion.identity;
		Vector3 local_scale = new Vector3(1f, 1f, 1f);

		internal void CopyFrom(Transform other)
		{
			gameObject = other.gameObject;
			local_position = other.local_position;
			local_rotation = other.local_rotation;
			local_scale = other.local_scale;
			parent_ref = other.parent_ref;
			children.AddRange(other.children);
			foreach (var child in children) child.parent_ref = this;
			if (parent_ref != null) parent_ref.children[parent_ref.children.IndexOf(other)] = this;
		}

		public Vector3 localPosition { get { return local_position; } set { local_position = value; } }
		public Quaternion localRotation { get { return local_rotation; } set { local_rotation = value; } }
		public Vector3 localScale { get { return local_scale; } set { local_scale = value; } }

		public Vector3 position
		{
			get { return parent_ref == null ? local_position : parent_ref.TransformPoint(local_position); }
			set { local_position = parent_ref == null ? value : parent_ref.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parent_ref == null ? local_rotation : parent_ref.rotation * local_rotation; }
			set { local_rotation = parent_ref == null ? value : Quaternion.Inverse(parent_ref.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return local_rotation.eulerAngles; } set { local_rotation = Quaternion.Euler(value); } }

		public Vector3 lossyScale
		{
			get { return parent_ref == null ? local_scale : Mul(parent_ref.lossyScale, local_scale); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static Vector3 Div(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = local_position + local_rotation * Mul(local_scale, point);
			return parent_ref == null ? p : parent_ref.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parent_ref == null ? point : parent_ref.InverseTransformPoint(point);
			return Div(Quaternion.Inverse(local_rotation) * (p - local_position), local_scale);
		}

		public Transform parent { get { return parent_ref; } }

		public Transform root
		{
			get
			{
				var t = this;
				while (t.parent_ref != null) t = t.parent_ref;
				return t;
			}
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform new_parent, bool worldPositionStays)
		{
			if (new_parent == parent_ref) return;
			bool was = gameObject.activeInHierarchy;
			Vector3 world_position = position, world_scale = lossyScale;
			Quaternion world_rotation = rotation;
			if (parent_ref != null) parent_ref.children.Remove(this);
			parent_ref = new_parent;
			if (new_parent != null) new_parent.children.Add(this);
			if (new_parent == null) gameObject.kept = false;
			if (worldPositionStays)
			{
				position = world_position;
				rotation = world_rotation;
				local_scale = parent_ref == null ? world_scale : Div(world_scale, parent_ref.lossyScale);
			}
			bool now = gameObject.activeInHierarchy;
			if (was != now) Lifecycle.ActivationChanged(gameObject, now);
		}

		public void LookAt(Transform target)
		{
			Vector3 direction = target.position - position;
			if (direction != Vector3.zero) rotation = Quaternion.LookRotation(direction, Vector3.up);
		}

		public void Rotate(Vector3 eulers) { local_rotation = local_rotation * Quaternion.Euler(eulers); }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				t = t.children.Find(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public void SetSiblingIndex(int index)
		{
			if (parent_ref == null) return;
			var list = parent_ref.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
	}
}
