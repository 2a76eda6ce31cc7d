// Stand-in for the Unity engine: UnityEngine.Object, ScriptableObject and the serialization attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int _nextInstanceID = 1;
		readonly int _instanceID = _nextInstanceID++;
		string _name;
		internal bool _destroyed;

		public virtual string name { get => _name; set => _name = value; }
		public int GetInstanceID() => _instanceID;
		/// <summary>
		/// Gives the short type name, as "Cube (GameObject)", where Unity gives the full one, as
		/// "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() => (name ?? "") + " (" + GetType().Name + ")";
		public override int GetHashCode() => _instanceID;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

		static bool isNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
		public static implicit operator bool(Object o) => !isNull(o);
		public static bool operator ==(Object a, Object b)
		{
			bool an = isNull(a), bn = isNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays = false)
		{
			if (isNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is ScriptableObject so) {
				var copy = (ScriptableObject)Serialization.NewInstance(so.GetType());
				Serialization.CopyFields(so, copy, null);
				copy.name = so.name + "(Clone)";
				return copy;
			}
			GameObject srcGO = original is GameObject g ? g : ((Component)original).gameObject;
			GameObject clone = Serialization.CloneTree(srcGO, parent, worldPositionStays);
			clone.name = srcGO.name + "(Clone)";
			Player.Activate(clone);
			if (original is GameObject) return clone;
			int idx = srcGO.components.IndexOf((Component)original);
			return clone.components[idx];
		}

		public static void Destroy(Object obj, float t = 0f) => Player.Destroy(obj, t);

		public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
		{
			var found = new List<T>();
			foreach (var root in Player.Roots.ToArray())
				found.AddRange(root.GetComponentsInChildren<T>(includeInactive));
			return found.ToArray();
		}
	}

	public class ScriptableObject : Object
	{
		internal static readonly List<ScriptableObject> _all = new List<ScriptableObject>();
		public ScriptableObject() { lock (_all) _all.Add(this); }
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Serialization.NewInstance(type);
			Player.Invoke(so, "Awake");
			Player.Invoke(so, "OnEnable");
			return so;
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute
	{
		public readonly Type[] Types;
		public RequireComponent(Type type) { Types = new[] { type }; }
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
	}
}
