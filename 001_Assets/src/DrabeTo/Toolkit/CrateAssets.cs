using System;
using System.Collections.Generic;
using UnityEngine;

namespace DrabeTo.Crates
{

	// A request to load one crate asset (see CrateDepot.LoadAsset); the result goes to OnPrefab, OnMaterial or dstImg
	public struct AssetReq
	{
		public string				RequestedURI;			// "/publisher/crate-name/assetID" (or a UIThemeLayer alias)
		public AssetFlags			ReqFlags;
		public CrateAsset			CrateAsset;				// set by CrateDepot.LoadAsset: the asset found (or the missing placeholder)

		public PrefabCallback		OnPrefab;
		public MaterialCallback		OnMaterial;

		public UnityEngine.UI.Image	dstImg;					// gets the sprite
		public float				scaleWidthForHeight;	// if > 0, dstImg is sized to this height, keeping the sprite's aspect
		public bool					loadIcon;				// load the asset's icon (from its crate's icon bundle)
		public bool					doSync;					// load before LoadAsset returns
		public Vector2				outImgSz;				// size dstImg shows the sprite at

		public bool LoadingIcon			{ get { return loadIcon; } }
		public bool ExpectingSprite		{ get { return loadIcon || dstImg != null; } }
		public bool ExpectingMaterial	{ get { return OnMaterial != null; } }

		public void Fail (string reason)
		{
			Debug.LogWarning ("LoadAsset '" + RequestedURI + "': " + reason);
			OnAsset (null);
		}

		public void OnSprite (Sprite sprite)
		{
			if (sprite == null || dstImg == null) {
				return;
			}
			Vector2 sz = sprite.rect.size;
			if (scaleWidthForHeight > 0f && sz.y > 0f) {
				sz.x *= scaleWidthForHeight / sz.y;
				sz.y = scaleWidthForHeight;
				dstImg.rectTransform.sizeDelta = sz;
			}
			dstImg.sprite = sprite;
			outImgSz = sz;
		}

		// Hands a loaded asset (null if it failed) to the callback the request expects
		public void OnAsset (UnityEngine.Object asset)
		{
			if (ExpectingSprite) {
				OnSprite (asset as Sprite);
			} else if (ExpectingMaterial) {
				OnMaterial (asset as Material);
			} else if (OnPrefab != null) {
				GameObject go = asset as GameObject;
				OnPrefab (go != null ? go.transform : null, this);
			}
		}
	}

	// One asset of a crate: the bundle holding it and its manifest entry's data
	public struct CrateAsset
	{
		public CrateBundle			ParentBundle;
		public string				AssetID;
		public AssetFlags			Flags;
		public Bounds				Bounds;					// in the asset's own space (zero if its entry has none)

		public CrateAsset (CrateBundle parentBundle, AssetEntry entry)
		{
			ParentBundle = parentBundle;
			AssetID = entry.AssetID;
			Flags = (AssetFlags) entry.Flags;
			var b = entry.Bounds;
			Bounds = b.Count >= 6 ? new Bounds (new Vector3 (b[0], b[1], b[2]), new Vector3 (b[3], b[4], b[5])) : new Bounds ();
		}
	}

	// A node of a crate's asset tree (as the asset picker shows it): a group (Subs) and/or an asset (AssetURI)
	public struct AssetNode
	{
		public string				Name;
		public string				AssetURI;				// "/publisher/crate-name/assetID", null for a group with no asset of its own
		public string				ShortDesc;
		public AssetFlags			Flags;
		public AssetNode[]			Subs;					// null for an asset

		public bool IsNull			{ get { return Name == null; } }

		public AssetNode (string name, string assetURI, AssetFlags flags, AssetNode[] subs)
		{
			Name = name;
			AssetURI = assetURI;
			ShortDesc = null;
			Flags = flags;
			Subs = subs;
		}

		// The tree of a bundle's assets titled title, grouped by the parts of their AssetIDs ("group/sub/name");
		// an entry whose AssetID names a group gives that group its name, URI and flags.  IsNull if there are no assets.
		public static AssetNode BuildAssetRoot (string title, string crateURIPrefix, IEnumerable<AssetEntry> assets)
		{
			Group root = new Group ();
			foreach (AssetEntry asset in assets) {
				if (string.IsNullOrEmpty (asset.AssetID)) {
					continue;
				}
				Group at = root;
				foreach (string part in asset.AssetID.Split ('/')) {
					at = at.Sub (part);
				}
				at.Entry = asset;
			}

			if (root.Subs == null) {
				return new AssetNode ();
			}
			return new AssetNode (title, null, AssetFlags.NoFlags, root.BuildSubs (crateURIPrefix));
		}

		class Group
		{
			public string			Part;
			public AssetEntry		Entry;
			public List<Group>		Subs;

			public Group Sub (string part)
			{
				if (Subs == null) {
					Subs = new List<Group> ();
				}
				foreach (Group sub in Subs) {
					if (sub.Part == part) {
						return sub;
					}
				}
				Group added = new Group { Part = part };
				Subs.Add (added);
				return added;
			}

			public AssetNode[] BuildSubs (string crateURIPrefix)
			{
				if (Subs == null) {
					return null;
				}
				AssetNode[] nodes = new AssetNode[Subs.Count];
				for (int i = 0; i < nodes.Length; i++) {
					Group g = Subs[i];
					AssetEntry e = g.Entry;
					nodes[i] = new AssetNode (
						(e != null && e.Name.Length > 0) ? e.Name : g.Part,
						e != null ? crateURIPrefix + "/" + e.AssetID : null,
						e != null ? (AssetFlags) e.Flags : AssetFlags.NoFlags,
						g.BuildSubs (crateURIPrefix)) {
						ShortDesc = e?.ShortDesc
					};
				}
				return nodes;
			}
		}
	}

	// The crate builds named by one or more snapshots (e.g. the factory's), by CrateURI
	public class CrateArchive
	{
		readonly Dictionary<string, CrateInfo>	_builds = new Dictionary<string, CrateInfo> ();	// by CrateBuildURI
		readonly Dictionary<string, CrateInfo>	_latest = new Dictionary<string, CrateInfo> ();	// by CrateURI

		public void ApplySnapshot (CrateSnapshot snapshot)
		{
			foreach (CrateInfo info in snapshot.Crates) {
				_builds[info.CrateBuildURI] = info;
				CrateInfo latest;
				if (!_latest.TryGetValue (info.CrateURI, out latest) || !latest.IsUpdateTo (info)) {
					_latest[info.CrateURI] = info;
				}
			}
		}

		// The given build of a crate, or its latest if buildID is "_"; null if the archive has none.
		// A leading '/' of crateURI is ignored.
		public CrateInfo GetCrateInfo (string crateURI, string buildID)
		{
			crateURI = crateURI.TrimStart ('/');
			CrateInfo info;
			if (buildID == "_") {
				_latest.TryGetValue (crateURI, out info);
			} else {
				_builds.TryGetValue (crateURI + "/" + buildID, out info);
			}
			return info;
		}
	}

	// The crate bundles that a holder of loaded assets depends on (cleared by CrateDepot.OnAssetsReleased)
	public class AssetTracker
	{
		public readonly List<CrateBundle>		BundleDepList = new List<CrateBundle> ();
	}
}
