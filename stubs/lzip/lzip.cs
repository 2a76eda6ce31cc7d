// Stand-in for the lzip store asset (zip archives), over System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

public static class lzip
{
	/// <summary>Extracts every entry of the zip file into the folder (overwriting); 1 on success, -1 if the file
	/// can't be read, -2 if it isn't a zip archive. The progress and buffer arguments aren't used here.</summary>
	public static int decompress_File(string zipArchive, string outPath, int[] progress, byte[] fileBuffer, ulong[] byteProgress, string password)
	{
		try {
			Directory.CreateDirectory(outPath);
			ZipFile.ExtractToDirectory(zipArchive, outPath, true);
			return 1;
		} catch (InvalidDataException e) {
			UnityEngine.Debug.LogWarning("lzip: " + e.Message);
			return -2;
		} catch (Exception e) {
			UnityEngine.Debug.LogWarning("lzip: " + e.Message);
			return -1;
		}
	}
}
