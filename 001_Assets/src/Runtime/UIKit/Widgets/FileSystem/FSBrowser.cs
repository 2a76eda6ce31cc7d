/*
 * Wraps SimpleFileBrowser's static FileBrowser behind an instance that collects filters, a default
 * extension and an initial path. Each Start method pushes these settings into FileBrowser and then
 * opens a save, select or load dialog. Results arrive later through the library's success and
 * cancel callbacks, which are adapted here to the caller's delegates. Cancellation is reported as
 * kUserAbort, and an unreadable file in the load dialog as kFileLoadFailed. Constructing any
 * instance also adds a Home quick link once per process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleFileBrowser;
using UnityEngine;
using FileStream = System.IO.FileStream;

namespace DrabeTo {

public class FSLink
{
    public string       Name;
    public string       Path;
    public Sprite       Icon;
    public string       IconID;

    public FSLink(string name, string path, string iconID = null, Sprite icon = null)
    {
        Name    = name;
        Path    = path;
        Icon    = icon;
        IconID  = iconID;
    }
}

public class FSBrowser
{
    public delegate bool ItemPassesFilter(string itemPath, string itemName);
    public delegate void OnItemsSelected(string[] URIs, string err);

    public struct SelectOpts
    {
        public string       Prompt;
        public bool         ShowAllFilesFilter;
        public bool         SelectDirs;
        public bool         MultiSelect;
        public string       SelectVerb; // e.g. "Import"
    }

    public const string         kUserAbort = "User cancelled";
    public const string         kFileLoadFailed = "File load failed";

    private List<FileBrowser.Filter>    _filters = new List<FileBrowser.Filter>();
    private string                      _defaultFilter;

    public string                       InitialPath;
    private static bool                 sAdded;
    
    public FSBrowser()
    {
        AddPlatformLinks();
    }

    public static void AddPlatformLinks()
    {
        // sAdded is set even when no desktop folder is found, so the lookup is not retried.
        if(sAdded)
            return;

        string homePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        if(homePath != null && homePath.Length > 0) {
            // Home is taken as the parent of the desktop folder; e.g. <home>/Desktop gives <home>.
            string    userPath = new DirectoryInfo(homePath).Parent.FullName;  
            FileBrowser.AddQuickLink("Home", userPath);
        }
        sAdded = true;
    }


    // Example: dlg.AddFilter("JPEG", "jpg,jpeg");
    public void AddFilter(string name, string extList, bool isDefault = false)
    {
        // Split on commas without trimming, so "jpg, jpeg" keeps a leading space in " jpeg"; with
        // isDefault, the first extension ("jpg" for "jpg,jpeg") becomes the default.
        var exts = extList.Split(',');
        FileBrowser.Filter filter = new FileBrowser.Filter(name, exts);
        _filters.Add(filter);
        if(isDefault)
            _defaultFilter = exts[0];
    }

    public void AddFilter(string name, ItemPassesFilter itemPassesFilter)
    {
        // Adapts the caller's predicate to the library filter, passing each entry's path and name.
        FileBrowser.Filter filter = new FileBrowser.Filter(name, (FileSystemEntry item) =>
                        {
                            return itemPassesFilter(item.Path, item.Name);
                        });
        _filters.Add(filter);
    }

    public void AddLink(string name, Environment.SpecialFolder dir, string iconID = null)
    {
        string dirPath = Environment.GetFolderPath(dir);
        // A special folder that yields a null or empty path on this platform is skipped.
        if(dirPath != null && dirPath.Length > 0)
            AddLink(new FSLink(name, dirPath, iconID));
    }

    public void AddLink(FSLink link)
    {
    }

    public void StartSaveDialog(Action<string[]> onSuccess, Action<string> onCancel, 
                                    string title = "Save", string saveButton = "Save", bool folderMode = false, bool allowMultiSelection = false)
    {
        FileBrowser.OnSuccess   cbSuccess = (string[] URIs) => { onSuccess(URIs); };
        FileBrowser.OnCancel    cbCancel = () => { onCancel(kUserAbort); };
        
        if(_defaultFilter != null)
            SimpleFileBrowser.FileBrowser.SetDefaultFilter(_defaultFilter);

        var mode = folderMode ? FileBrowser.PickMode.Folders : 
                                FileBrowser.PickMode.Files;
        // false hides the library's all-files filter, leaving only the filters added here.
        FileBrowser.SetFilters(false, _filters);
        FileBrowser.ShowSaveDialog(
                    cbSuccess, cbCancel,
                    mode, 
                    allowMultiSelection,
                    InitialPath, title, saveButton
                    );
    }

    // Always start async call and return immediately
    public void StartSelectDialog(SelectOpts opts, OnItemsSelected onCompletion)
    {
        // One delegate serves both outcomes: success passes URIs with a null error, and cancel
        // passes null URIs with kUserAbort.
        FileBrowser.OnSuccess   cbSuccess = (string[] URIs) => { onCompletion(URIs, null); };
        FileBrowser.OnCancel    cbCancel = () => { onCompletion(null, kUserAbort); };
        
        if(_defaultFilter != null)
            FileBrowser.SetDefaultFilter(_defaultFilter);

        var mode = opts.SelectDirs ? FileBrowser.PickMode.Folders : 
                                     FileBrowser.PickMode.Files;
        FileBrowser.SetFilters(opts.ShowAllFilesFilter, _filters);
        FileBrowser.ShowLoadDialog(
                    cbSuccess, cbCancel,
                    mode, 
                    opts.MultiSelect,
                    InitialPath, 
                    opts.Prompt,
                    opts.SelectVerb, 
                    "Select"
                    );
    }

    public void StartLoadDialog(Action<string, byte[]> onSuccess, Action<string> onFail, 
                                string title = "Select File", string selectButton = "Open", string initialPath = null)
    {
        FileBrowser.OnSuccess   cbSuccess = (string[] URIs) => 
                    {
                        // Only the first path is read, as multi-selection is off; the read runs
                        // synchronously inside the callback, and a null result goes to onFail when
                        // one is given.
                        var path = URIs[0];
                        byte[] bytes = FileBrowserHelpers.ReadBytesFromFile(path);
                        if(bytes == null) {
                            if(onFail != null)
                                onFail(kFileLoadFailed);
                        }else
                            onSuccess(path, bytes);
                    };
        FileBrowser.OnCancel    cbCancel = () => 
                    { 
                        if(onFail != null)
                            onFail(kUserAbort); 
                    };
        
        if(_defaultFilter != null)
            FileBrowser.SetDefaultFilter(_defaultFilter);

        FileBrowser.SetFilters(false, _filters);
        // Starts from the initialPath argument here, not the InitialPath field.
        FileBrowser.ShowLoadDialog(
                    cbSuccess, cbCancel,
                    FileBrowser.PickMode.Files, 
                    false,
                    initialPath, title, selectButton
                    );
    }

}

} // DrabeTo
