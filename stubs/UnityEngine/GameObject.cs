// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour (life cycle driven by Player).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _isAsset;     // a loaded view (prefab) outside the scene: no life cycle
		int _layer;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			addTransform(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
			Player.AddRoot(this);
			foreach (var type in components)
				if (type != typeof(Transform) && type != typeof(RectTransform)) AddComponent(type);
		}
		internal GameObject(string name, bool rect, bool isAsset)
		{
			this.name = name;
			_isAsset = isAsset;
			addTransform(rect ? new RectTransform() : new Transform());
			if (!isAsset) Player.AddRoot(this);
		}
		void addTransform(Transform t)
		{
			t._gameObject = this;
			components.Add(t);
		}

		public Transform transform => (Transform)components[0];
		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get => _layer; set => _layer = value; }
		public bool activeInHierarchy => _activeSelf && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		internal bool inScene => !_isAsset && !_destroyed;

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			if (!inScene) { _activeSelf = value; return; }
			bool wasActive = activeInHierarchy;
			if (!value) {
				if (wasActive) Player.DeactivateTree(this);
				_activeSelf = false;
			} else {
				_activeSelf = true;
				if (activeInHierarchy) Player.Activate(this);
			}
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			// Beyond this swap no check is made: a second Transform or RectTransform, or a second
			// copy of a component marked DisallowMultipleComponent, is simply added here, whereas
			// Unity refuses both.
			if (type == typeof(RectTransform) && !(transform is RectTransform)) {
				var old = transform;
				var rt = new RectTransform();
				rt._gameObject = this;
				rt.adopt(old);
				components[0] = rt;
				return rt;
			}
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var rtype in req.Types)
					if (GetComponent(rtype) == null) AddComponent(rtype);
			var c = (Component)Serialization.NewInstance(type);
			c._gameObject = this;
			components.Add(c);
			if (inScene && activeInHierarchy) Player.Awaken(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (!c._destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T[] GetComponents<T>() => components.Where(c => !c._destroyed && c is T).Cast<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			collect(list, includeInactive);
			return list.ToArray();
		}
		void collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy && !_isAsset) return;
			list.AddRange(GetComponents<T>());
			foreach (var child in transform._children.ToArray())
				child.gameObject.collect(list, includeInactive);
		}
		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			for (var t = transform; t != null; t = t.parent) {
				var c = t.gameObject.GetComponent<T>();
				if (c != null && (includeInactive || t.gameObject.activeInHierarchy || _isAsset)) return c;
			}
			return default;
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (var t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		public GameObject gameObject => _gameObject;
		public Transform transform => _gameObject?.transform;
		public override string name { get => _gameObject?.name; set { if (_gameObject != null) _gameObject.name = value; } }
		public T GetComponent<T>() => _gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => _gameObject.GetComponentsInParent<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set {
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb && mb._awoken && gameObject.activeInHierarchy && !_destroyed) {
					if (value) Player.Enable(mb); else Player.Disable(mb);
				}
			}
		}
		public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy && !_destroyed;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started, _onEnabled;

		public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
	}
}
