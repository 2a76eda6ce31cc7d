/*
 * Creates a randomly named directory under the application's temporary cache path the first time
 * Pathname is read, and deletes it with its contents on Dispose. Startup must run before that
 * first read, because it sets the shared base path.
 */
using System;
using System.IO;
using System.Text;
using Debug = UnityEngine.Debug;
using UnityEngine;

// Make a random sub-folder and remove it when instance is disposed
namespace DrabeTo {
public class TempDir : IDisposable
{
    public static readonly string   kBase32 = "0123456789bcdefghjkmnpqrstuvwxyz"; // no "aeiou" or "l"

    private string      _path;
    private static string   _tmpPath;

    public static void   Startup()
    {
        if(_tmpPath == null) {
            _tmpPath = Application.temporaryCachePath + "/tmp/";
        }
    }

    public static void AppendRandomName(StringBuilder path, int numChars = 16)
    {
        // Each Next() value yields up to six characters, five bits each, used as indexes into the
        // 32-character alphabet; 16 characters take three calls (6+6+4).
        var rgen = new System.Random(Guid.NewGuid().GetHashCode());
        int ndx = 0;
        while( ndx < numChars)
        {
            uint    val = unchecked((uint) rgen.Next());
            for(int i = 0; ndx < numChars && i < 6; i++) {
                path.Append(kBase32[(int)val & 31]);
                ndx++;
                val >>= 5;
            }
        }
    }

    public string       Pathname
    {
        get {
            if(_path == null) {
                // The second null check inside the lock makes only one thread build the name and
                // create the directory.
                lock(this) {
                    if(_path == null) {
                        var buf = new StringBuilder(200);
                        buf.Append(_tmpPath);
                        AppendRandomName(buf);
                        _path = buf.ToString();
                        Directory.CreateDirectory(_path);
                    }
                }
            }
            return _path;
        }
    }

    public void Dispose()
    {
        if(_path != null)
        {
            try {
                // A directory already gone is ignored; _path is nulled, so a second Dispose does
                // nothing and reading Pathname again makes a new directory.
                Directory.Delete(_path, true);
            } catch(DirectoryNotFoundException) {}
            _path = null;
        }
    }
}
} // DrabeTo
