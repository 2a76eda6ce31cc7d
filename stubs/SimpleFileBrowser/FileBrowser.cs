// Stand-in for the SimpleFileBrowser store asset: FileBrowser's load/save dialogs over the real file system, its
// filters, quick links and FileBrowserHelpers. The dialog is a view object "FileBrowser" at the scene root: its
// `text` lists the folder; typing a path into it (`type FileBrowser PATH`, paths split by '|', relative to the folder)
// answers it, its "Cancel" button cancels it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SimpleFileBrowser
{
	public struct FileSystemEntry
	{
		public readonly string Path;
		public readonly string Name;
		public readonly bool IsDirectory;
		public FileSystemEntry(string path, bool isDirectory)
		{
			Path = path;
			Name = System.IO.Path.GetFileName(path);
			IsDirectory = isDirectory;
		}
	}

	public static class FileBrowserHelpers
	{
		/// <summary>The file's bytes, or null if it can't be read.</summary>
		public static byte[] ReadBytesFromFile(string path)
		{
			try { return File.ReadAllBytes(path); } catch (Exception e) { Debug.LogWarning(e.Message); return null; }
		}
	}

	public class FileBrowser : MonoBehaviour
	{
		public delegate void OnSuccess(string[] paths);
		public delegate void OnCancel();
		/// <summary>
		/// The public SimpleFileBrowser PickMode also has FilesAndFolders = 2; this stub leaves it
		/// out, so only Files and Folders can be named here.
		/// </summary>
		public enum PickMode { Files = 0, Folders = 1 }

		public class Filter
		{
			public readonly string name;
			readonly HashSet<string> _exts;
			readonly Predicate<FileSystemEntry> _pass;

			public Filter(string name, params string[] extensions)
			{
				this.name = name;
				_exts = new HashSet<string>(extensions.Select(e => e.Trim().TrimStart('.').ToLowerInvariant()));
			}
			public Filter(string name, Predicate<FileSystemEntry> filter)
			{
				this.name = name;
				_pass = filter;
			}
			internal bool Has(string ext) => _exts != null && _exts.Contains(ext.TrimStart('.').ToLowerInvariant());
			internal bool Passes(FileSystemEntry e) =>
				e.IsDirectory || (_pass != null ? _pass(e) : _exts.Contains(Path.GetExtension(e.Name).TrimStart('.').ToLowerInvariant()));
		}

		static readonly List<(string name, string path)> _quickLinks = new List<(string, string)>();
		static readonly List<Filter> _filters = new List<Filter>();
		static string _defaultExt;
		static FileBrowser _shown;

		public static bool AddQuickLink(string name, string path)
		{
			if (!Directory.Exists(path) || _quickLinks.Exists(q => q.path == path)) return false;
			_quickLinks.Add((name, path));
			return true;
		}

		public static void SetFilters(bool showAllFilesFilter, IEnumerable<Filter> filters)
		{
			_filters.Clear();
			if (filters != null) _filters.AddRange(filters);
			if (showAllFilesFilter || _filters.Count == 0) _filters.Add(new Filter("All Files", e => true));
		}

		public static void SetDefaultFilter(string defaultFilter) => _defaultExt = defaultFilter;

		public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
			string initialPath = null, string title = "Save", string saveButtonText = "Save") =>
			show(true, onSuccess, onCancel, pickMode, allowMultiSelection, initialPath, title, saveButtonText);

		/// <summary>buttonText falls back to defaultButtonText when empty.</summary>
		public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
			string initialPath = null, string title = "Load", string loadButtonText = null, string defaultButtonText = "Select") =>
			show(false, onSuccess, onCancel, pickMode, allowMultiSelection, initialPath, title,
				string.IsNullOrEmpty(loadButtonText) ? defaultButtonText : loadButtonText);

		static bool show(bool save, OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool multi, string initialPath, string title, string button)
		{
			if (_shown != null) return false;
			var go = new GameObject("FileBrowser", typeof(RectTransform));
			var dlg = go.AddComponent<FileBrowser>();
			dlg._save = save; dlg._onSuccess = onSuccess; dlg._onCancel = onCancel; dlg._mode = pickMode; dlg._multi = multi;
			dlg._title = title; dlg._button = button;
			dlg._folder = Directory.Exists(initialPath) ? Path.GetFullPath(initialPath) : _quickLinks.Count > 0 ? _quickLinks[0].path : Directory.GetCurrentDirectory();
			dlg._filter = _filters.FirstOrDefault(f => _defaultExt != null && f.Has(_defaultExt)) ?? _filters.FirstOrDefault();
			var cancel = new GameObject("Cancel", typeof(RectTransform), typeof(Button));
			cancel.transform.SetParent(go.transform, false);
			cancel.GetComponent<Button>().onClick.AddListener(dlg.cancel);
			_shown = dlg;
			return true;
		}

		static FileBrowser()
		{
			var next = Keyboard.TypeInto;
			Keyboard.TypeInto = (go, typed) => {
				var dlg = go.GetComponent<FileBrowser>();
				if (dlg == null) return next?.Invoke(go, typed) ?? false;
				dlg.answer(typed);
				return true;
			};
		}

		bool _save, _multi;
		PickMode _mode;
		string _title, _button, _folder;
		Filter _filter;
		OnSuccess _onSuccess;
		OnCancel _onCancel;

		/// <summary>What the dialog shows: title, folder, the entries that pass the filter, and the button.</summary>
		public string text
		{
			get {
				var sb = new StringBuilder(_title).Append(": ").Append(_folder);
				foreach (var e in entries()) sb.Append('\n').Append(e.Name).Append(e.IsDirectory ? "/" : "");
				return sb.Append("\n[").Append(_button).Append(']').ToString();
			}
		}

		IEnumerable<FileSystemEntry> entries()
		{
			IEnumerable<FileSystemEntry> all;
			try {
				all = Directory.GetDirectories(_folder).OrderBy(p => p).Select(p => new FileSystemEntry(p, true))
					.Concat(Directory.GetFiles(_folder).OrderBy(p => p).Select(p => new FileSystemEntry(p, false)));
			} catch (Exception) { yield break; }
			foreach (var e in all) {
				if (_mode == PickMode.Folders && !e.IsDirectory) continue;
				if (_filter == null || _filter.Passes(e)) yield return e;
			}
		}

		void answer(string typed)
		{
			var paths = typed.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
				.Select(p => Path.GetFullPath(Path.Combine(_folder, p))).ToArray();
			if (paths.Length == 0 || (!_multi && paths.Length > 1)) { Debug.LogWarning("FileBrowser: pick " + (_multi ? "one or more paths" : "one path")); return; }
			if (paths.Length == 1 && Directory.Exists(paths[0]) && _mode == PickMode.Files) { _folder = paths[0]; return; }   // into the folder
			foreach (var p in paths) {
				bool isDir = Directory.Exists(p), isFile = File.Exists(p);
				bool ok = _mode == PickMode.Folders ? isDir : _mode == PickMode.Files ? isFile || (_save && !isDir) : isDir || isFile || _save;
				if (!ok) { Debug.LogWarning("FileBrowser: can't pick " + p); return; }
			}
			close();
			_onSuccess?.Invoke(paths);
		}

		void cancel()
		{
			close();
			_onCancel?.Invoke();
		}

		void close()
		{
			if (_shown == this) _shown = null;
			Destroy(gameObject);
		}
	}
}
