// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T>): runtime listeners,
// and the calls a view wires to a target's method by name (persistent calls, copied by Instantiate as Unity's are).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call set in a view: the method named on the target (a component, or each component of a GameObject),
	/// given the event's argument or else the view's string argument.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string method;
		public string argument;

		internal void Invoke(object arg)
		{
			if (!target || string.IsNullOrEmpty(method)) return;
			arg ??= argument;
			if (target is GameObject go) foreach (var c in go.GetComponents<Component>()) call(c, arg);
			else call(target, arg);
		}
		void call(object on, object arg)
		{
			for (var t = on.GetType(); t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != method || m.IsGenericMethod) continue;
					var ps = m.GetParameters();
					if (ps.Length == 0) { m.Invoke(on, null); return; }
					if (ps.Length == 1 && (arg == null || ps[0].ParameterType.IsInstanceOfType(arg))) { m.Invoke(on, new[] { arg }); return; }
				}
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> calls = new List<PersistentCall>();
		public abstract void RemoveAllListeners();
		protected void invokePersistent(object arg) { foreach (var c in calls.ToArray()) c.Invoke(arg); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> _listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) => _listeners.Add(call);
		public override void RemoveAllListeners() => _listeners.Clear();
		public void Invoke()
		{
			invokePersistent(null);
			foreach (var l in _listeners.ToArray()) l();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
		public override void RemoveAllListeners() => _listeners.Clear();
		public void Invoke(T0 arg0)
		{
			invokePersistent(arg0);
			foreach (var l in _listeners.ToArray()) l(arg0);
		}
	}
}
