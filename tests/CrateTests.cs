using System.IO;
using DrabeTo.Crates;
using Xunit;

namespace Tests
{
	public class CrateTests
	{
		[Fact]
		public void SnapshotFormsEachCratesURLFromItsTemplateAndFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "factory");
			var snap = CrateSnapshot.ParseAndProcess(dir, null, "{\"CrateURL\":\"{CrateURI}/{BuildID}.macOS.crate\",\"Crates\":["
				+ "{\"CrateURI\":\"pub.org/core\",\"BuildID\":\"2021.02\"},"
				+ "{\"CrateURI\":\"pub.org/skies\",\"BuildID\":\"7\",\"URL\":\"http://127.0.0.1:9/skies.crate\"}]}");
			Assert.Equal(Path.Combine(dir, "pub.org/core/2021.02.macOS.crate"), snap.Crates[0].URL);
			Assert.Equal("http://127.0.0.1:9/skies.crate", snap.Crates[1].URL);
			Assert.Equal("pub.org/core/2021.02", snap.Crates[0].CrateBuildURI);
			Assert.Null(CrateSnapshot.ParseAndProcess(dir, null, "{\"Crates\":7}"));
		}

		[Fact]
		public void OnlyALaterBuildOfTheSameCrateIsAnUpdate()
		{
			var v1 = new CrateInfo { CrateURI = "pub.org/core", BuildID = "2021.01" };
			var v2 = new CrateInfo { CrateURI = "pub.org/core", BuildID = "2021.02" };
			var other = new CrateInfo { CrateURI = "pub.org/skies", BuildID = "2021.01" };
			Assert.True(v2.IsUpdateTo(v1));
			Assert.False(v1.IsUpdateTo(v2));
			Assert.False(v1.IsUpdateTo(v1.Clone()));
			Assert.False(v2.IsUpdateTo(other));
			Assert.True(v1.IsUpdateTo(null));
		}
	}
}
