// Stand-in for frame8's extension methods (shipped with the OSA store asset): GetComponentAtPath.
using UnityEngine;

namespace frame8.Logic.Misc.Other.Extensions
{
	public static class UnityExtensions
	{
		/// <summary>The component of the object at the path below the transform (null if there's none).</summary>
		public static T GetComponentAtPath<T>(this Transform transform, string path, out T component) where T : Component
		{
			var t = transform.Find(path);
			component = t != null ? t.GetComponent<T>() : null;
			return component;
		}
	}
}
