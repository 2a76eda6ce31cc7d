using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace DrabeTo.Crates
{

	// Hand-written members of the generated crate messages (Crates.Messages.cs)

	public sealed partial class CrateInfo
	{
		// "publisher/crate-name/build-id": where the crate is kept in the depot
		public string CrateBuildURI {
			get {
				return CrateURI + "/" + BuildID;
			}
		}

		// The publisher part of CrateURI (e.g. "beltelix.org")
		public string PublisherID {
			get {
				int slash = CrateURI.IndexOf ('/');
				return slash < 0 ? CrateURI : CrateURI.Substring (0, slash);
			}
		}

		// True if this is a later build of the same crate than other (or there is no other).
		// Builds are ordered as their BuildIDs sort, as the depot orders its build folders.
		public bool IsUpdateTo (CrateInfo other)
		{
			if (other == null) {
				return true;
			}
			return CrateURI == other.CrateURI && string.CompareOrdinal (BuildID, other.BuildID) > 0;
		}

		// Forms URL from urlTemplate unless the crate names its own URL (see CrateSnapshot.CrateURL)
		public void SetURLFromTemplate (string urlTemplate, StringBuilder sb)
		{
			if (URL.Length > 0 || string.IsNullOrEmpty (urlTemplate)) {
				return;
			}
			sb.Clear ();
			sb.Append (urlTemplate);
			sb.Replace ("{CrateBuildURI}", CrateBuildURI);
			sb.Replace ("{CrateURI}", CrateURI);
			sb.Replace ("{BuildID}", BuildID);
			URL = sb.ToString ();
		}
	}

	public sealed partial class CrateManifest
	{
		// AssetID of the crate's own icon in its icon bundle
		public const string kCrateIconID = "crate-icon";
	}

	public sealed partial class CrateSnapshot
	{
		// Parses a snapshot (protoBuf if given, else json) read from the folder path and forms each crate's URL,
		// relative URLs being taken from path.  Returns null if there is nothing to parse or it doesn't parse.
		public static CrateSnapshot ParseAndProcess (string path, byte[] protoBuf, string json)
		{
			CrateSnapshot snapshot = null;
			try {
				if (protoBuf != null) {
					snapshot = Parser.ParseFrom (protoBuf);
				} else if (json != null) {
					snapshot = Parser.ParseJson (json);
				}
			} catch (Exception e) {
				Debug.LogWarning ("CrateSnapshot in '" + path + "' failed to parse: " + e.Message);
				return null;
			}

			if (snapshot != null) {
				StringBuilder sb = new StringBuilder (200);
				foreach (CrateInfo crate in snapshot.Crates) {
					crate.SetURLFromTemplate (snapshot.CrateURL, sb);
					if (crate.URL.Length > 0 && !crate.URL.Contains ("://") && !Path.IsPathRooted (crate.URL)) {
						crate.URL = Paths.Join (path, crate.URL);
					}
				}
			}
			return snapshot;
		}
	}
}
