// Stand-in for the Unity engine: Transform and RectTransform with real parent/child TRS and RectTransform rects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;

		internal void adopt(Transform old)
		{
			_parent = old._parent;
			_localPosition = old._localPosition; _localRotation = old._localRotation; _localScale = old._localScale;
			foreach (var c in old._children) { c._parent = this; _children.Add(c); }
			if (_parent != null) _parent._children[_parent._children.IndexOf(old)] = this;
		}

		/// <summary>
		/// Read-only here, unlike Unity, whose parent property can be set; reparenting goes only
		/// through SetParent.
		/// </summary>
		public Transform parent { get => _parent; }
		public int childCount => _children.Count;
		public Transform GetChild(int index) => _children[index];

		public virtual Vector3 localPosition { get => _localPosition; set { _localPosition = value; changed(); } }
		public Quaternion localRotation { get => _localRotation; set { _localRotation = value; changed(); } }
		public Vector3 localScale { get => _localScale; set { _localScale = value; changed(); } }
		public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
		internal virtual void changed() { }

		public Matrix4x4 localToWorldMatrix
		{
			get {
				var m = Matrix4x4.TRS(localPosition, _localRotation, _localScale);
				return _parent == null ? m : _parent.localToWorldMatrix * m;
			}
		}
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
			set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
		}
		public Quaternion rotation
		{
			get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
			set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; }
		/// <summary>
		/// Multiplies the scales axis by axis and ignores rotation; Unity's lossyScale takes a
		/// rotated parent into account, so the two differ under a rotated parent with non-uniform
		/// scale.
		/// </summary>
		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
		public Vector3 forward { get => rotation * Vector3.forward; }
		public Vector3 right { get => rotation * Vector3.right; }
		public Vector3 up { get => rotation * Vector3.up; }

		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
		public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var dir = worldPosition - position;
			if (dir.sqrMagnitude > 0) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent) return;
			var go = gameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			if (_parent != null) _parent._children.Remove(this); else Player.RemoveRoot(go);
			_parent = p;
			if (p != null) p._children.Add(this); else if (!go._isAsset) Player.AddRoot(go);
			if (worldPositionStays) {
				rotation = rot;
				position = pos;
				var ps = p == null ? Vector3.one : p.lossyScale;
				// The scale that keeps the world size is found axis by axis, ignoring rotation, so
				// it can differ from Unity's result under a rotated parent.
				localScale = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
			}
			changed();
			if (go.inScene) {
				bool isActive = go.activeInHierarchy;
				if (wasActive && !isActive) Player.DeactivateTree(go, true);
				else if (!wasActive && isActive) Player.Activate(go);
				Player.SendToTree(go, "OnTransformParentChanged");
			}
		}
		static float div(float a, float b) => b == 0 ? a : a / b;

		/// <summary>
		/// A root object always gives 0 here; in Unity a root gives its place among the scene's
		/// roots.
		/// </summary>
		public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			// A root object's order is left unchanged here, while Unity reorders the scene's
			// roots.
			if (_parent == null) return;
			_parent._children.Remove(this);
			_parent._children.Insert(Math.Clamp(index, 0, _parent._children.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		public Transform Find(string path)
		{
			var t = this;
			foreach (var part in path.Split('/')) {
				Transform next = null;
				foreach (var c in t._children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
	}

	public class RectTransform : Transform
	{
		public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
		public enum Axis { Horizontal = 0, Vertical = 1 }

		Vector2 _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f);
		Vector2 _sizeDelta = new Vector2(100, 100), _anchoredPosition;
		internal Rect _lastSentRect;
		internal override void changed() { base.changed(); if (_gameObject != null && gameObject.inScene) Player.sendRectChanges(gameObject); }

		public Vector2 anchorMin { get => _anchorMin; set { _anchorMin = value; changed(); } }
		public Vector2 anchorMax { get => _anchorMax; set { _anchorMax = value; changed(); } }
		public Vector2 sizeDelta { get => _sizeDelta; set { _sizeDelta = value; changed(); } }
		public Vector2 anchoredPosition { get => _anchoredPosition; set { _anchoredPosition = value; changed(); } }
		public Vector2 pivot { get => _pivot; set { _pivot = value; changed(); } }
		public Vector3 anchoredPosition3D
		{
			get => new Vector3(_anchoredPosition.x, _anchoredPosition.y, _localPosition.z);
			set { _anchoredPosition = new Vector2(value.x, value.y); _localPosition.z = value.z; changed(); }
		}
		RectTransform parentRect => _parent as RectTransform;

		// the rectangle in the parent's local space that the anchors span
		Rect anchorArea()
		{
			var pr = parentRect.rect;
			var min = pr.min + Vector2.Scale(pr.size, _anchorMin);
			var max = pr.min + Vector2.Scale(pr.size, _anchorMax);
			return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}
		Vector2 anchorRefPoint()
		{
			var a = anchorArea();
			return a.min + Vector2.Scale(a.size, _pivot);
		}

		public override Vector3 localPosition
		{
			get {
				if (parentRect == null) return _localPosition;
				var p = anchorRefPoint() + _anchoredPosition;
				return new Vector3(p.x, p.y, _localPosition.z);
			}
			set {
				if (parentRect == null) { _localPosition = value; changed(); return; }
				_anchoredPosition = new Vector2(value.x, value.y) - anchorRefPoint();
				_localPosition.z = value.z;
				changed();
			}
		}

		public Rect rect
		{
			get {
				var size = parentRect == null ? _sizeDelta : anchorArea().size + _sizeDelta;
				return new Rect(-Vector2.Scale(_pivot, size), size);
			}
		}

		public Vector2 offsetMin
		{
			get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			var parentSize = parentRect == null ? Vector2.zero : anchorArea().size;
			var sd = _sizeDelta;
			sd[i] = size - parentSize[i];
			sizeDelta = sd;
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			float a = end ? 1 : 0;
			var amin = _anchorMin; var amax = _anchorMax; amin[axis] = a; amax[axis] = a;
			_anchorMin = amin; _anchorMax = amax;
			var sd = _sizeDelta; sd[axis] = size; _sizeDelta = sd;
			var ap = _anchoredPosition;
			ap[axis] = end ? -inset - size * (1 - _pivot[axis]) : inset + size * _pivot[axis];
			anchoredPosition = ap;
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
		}
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			var m = localToWorldMatrix;
			for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
		}
	}
}
