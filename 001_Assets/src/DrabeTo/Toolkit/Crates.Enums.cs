namespace DrabeTo.Crates
{
	using DrabeTo.Crates;
	using System;
	using UnityEngine;
	using Google.Protobuf;
	using Google.Protobuf.Collections;
	using Google.Protobuf.Reflection;
	using pbr = global::Google.Protobuf.Reflection;

	/// <summary>
	///  Holds the crate schema.
	/// </summary>
	public enum CrateSchema {
		[pbr::OriginalName("UndefinedSchema")] UndefinedSchema = 0,
		[pbr::OriginalName("v100")] V100 = 100,
	}

	/// <summary>
	/// Each member is its own bit, so flags combine with OR. The numbers are the serialized values
	/// and must stay fixed.
	/// </summary>
	public enum AssetFlags {
		[pbr::OriginalName("NoFlags")] NoFlags = 0,
		[pbr::OriginalName("IsTex2D")] IsTex2D = 1,
		[pbr::OriginalName("IsSprite")] IsSprite = 2,
		[pbr::OriginalName("IsMaterial")] IsMaterial = 4,
		[pbr::OriginalName("IsPlaceable")] IsPlaceable = 8,
		[pbr::OriginalName("IsRectTransform")] IsRectTransform = 16,
		[pbr::OriginalName("IsUI")] IsUi = 32,
		[pbr::OriginalName("IsImage")] IsImage = 64,
		[pbr::OriginalName("IsGlyph")] IsGlyph = 128,
		[pbr::OriginalName("HasIcon")] HasIcon = 256,
		[pbr::OriginalName("IsPrivate")] IsPrivate = 512,
		[pbr::OriginalName("IsSkybox")] IsSkybox = 1024,
		[pbr::OriginalName("AutoScale")] AutoScale = 2048,
		[pbr::OriginalName("IsSurface")] IsSurface = 4096,
	}

	/// <summary>
	/// Bitflags used to define the scope of inspection at a particular search point within a Manifest.  The scope can be defined to include content in the current Merkle-Node, or any of its child nodes up to a relative maximum Depth.
	/// </summary>
	[Flags]
	public enum CrateScope {
		/// <summary>
		/// All sets every bit of the low byte, Recommended's bit among them.
		/// </summary>
		All = 255,
		Recommended = 4,
	}

	public delegate void ProgressCallback(string msg, float progress);
	public delegate void PrefabCallback(Transform prefab, AssetReq req);
	public delegate void MaterialCallback(Material material);
	public delegate void AssetsCallback(UnityEngine.Object[] objs);

}
