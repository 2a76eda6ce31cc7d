/*
 * Holds shared app services, a download queue and small containers. App is a singleton that loads
 * settings and app vars at startup, trying the cached copy under persistent data first and then
 * the factory copy under streaming assets. It can refresh vars from the host and, as a timer,
 * writes settings back when their revision has changed. DownloadMgr's background loop takes queued
 * Downloads one at a time and runs each through a reused DownloadTask, which streams it to a file
 * via HttpWebRequest callbacks with resume and up to three attempts, posting status to the Unity
 * thread through Runtime.EnqueueAction. ListStore and MapStore keep values under integer IDs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DrabeTo.Crates;
using UnityAsync;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DrabeTo
{
    /*
     *
     * APP SERVICES
     * 
     */ 

    public class App : Timer {
        /// <summary>
        /// FactoryPath points at the _factory folder inside streaming assets, and AppDataPath is
        /// the persistent data folder with a trailing slash.
        /// </summary>
        private App(AppParams pb) {
            Params = pb;
            FactoryPath = Application.streamingAssetsPath + "/" + kFactorySubDir;

            // Platform specific locations:
            // Android: /data/data/<package_id>/files
            // iOS: Application/<application_id>/Documents
            // OSX: ~/Library/Application Support/<CompanyName>/<ProductName>
            // Windows: C:\Users\<username>\AppData\LocalLow\<CompanyName>\<ProductName>
            AppDataPath = Application.persistentDataPath + "/";

        }
        /// <summary>
        /// Only the first call builds the instance. Instance is set before startup is awaited, so a
        /// second call made meanwhile returns at once even though loading has not finished.
        /// </summary>
        public static async Task Startup(AppParams pb) {
            if(Instance != null) return;
            Instance = new App(pb);
            await Instance.startup();
        }
        public static void Exit() {
            Application.Quit();
        }
        public readonly AppParams Params;
        /// <summary>
        /// Vars and the static host prefix are filled only by a successful updateAppVars. The URL
        /// helpers and LoadVarsFromHost read Vars.HostDomain, so vars must have been parsed before
        /// they are used.
        /// </summary>
        public static AppVars Vars;
        public static StrStore Settings;
        public readonly string FactoryPath;
        public readonly string AppDataPath;
        public static App Instance = null;

        public const string kPrevCrateCheck = "app-crate-check";
        public const string kPrevVarsCheck = "app-vars-check";
        public const string kAppVarsFilename = "stargate-app-vars.json";
        private const string kSettingsFilename = "app-settings.json";
        public const string kFactorySubDir = "_factory";
        public const string kURISchemePrefix = "plan://";
        public const string kURISchemePrefix_Alt = "plan3d://";



        public static string FormAppLink(string uri)
        {
            if(uri.StartsWith(kURISchemePrefix)) {
                return uri;
            }
            return kURISchemePrefix + uri;
        }

        public static string FormPublicURL(string chURI) //doesn't enforce escape chars
        {
            //handle specal .link subdomain case
            const string matchSub = ".link/";
            if(chURI.StartsWith(Vars.HostDomain)) {
                string subPath = chURI.Substring(Vars.HostDomain.Length + 1);
                return _httpsHostPrefix + matchSub + subPath;
            }
            return _httpsHostPrefix + "link/" + chURI;
        }

        public static string UnwrapDeepLink(string url) //strips the host portion or scheme
        {
            string uri = null;
            if(url.StartsWith(_httpsHostPrefix)) {
                string subPath = url.Substring(_httpsHostPrefix.Length);

                //handle specal .link subdomain case
                const string matchSub = ".link/";
                if(subPath.StartsWith(matchSub)) {
                    uri = Vars.HostDomain + subPath.Substring(matchSub.Length - 1);
                }

                //vanilla world host case
                else if(subPath.StartsWith("link/")) {
                    uri = subPath.Substring(5);
                }
            } else if(url.StartsWith(kURISchemePrefix)) {
                uri = url.Substring(kURISchemePrefix.Length);
            } else if(url.StartsWith(kURISchemePrefix_Alt)) {
                uri = url.Substring(kURISchemePrefix_Alt.Length);
            }
            if(string.IsNullOrEmpty(uri))
                return null;
            return uri;
        }

        /// <summary>
        /// Settings fall back to an empty store when no file loads, and recording its current Rev
        /// makes Flush skip writing until something changes it. Registering with Runtime comes
        /// last, so timer flushes only begin after vars are loaded.
        /// </summary>
        public async Task startup() {
            Settings = StrStore.LoadFromFile(kSettingsFilename);
            if(Settings == null) {
                Settings = new StrStore();
            }
            _revOnDisk = Settings.Rev; 
            await readAppVars();
            Runtime.Instance.AddTimer(this);
        }

        /// <summary>
        /// Both lookups use AppDomainName/stargate-app-vars.json. The copy saved under persistent
        /// data by a host refresh wins, and its read errors are ignored. If that copy is missing or
        /// fails to parse, the factory copy is tried. Neither source is written back to disk here.
        /// </summary>
        public async Task readAppVars() {
            string resPath = Paths.Join(Instance.Params.AppDomainName, kAppVarsFilename);
            string resPath_local = Paths.Join(AppDataPath, resPath);
            if(_appVarsJson == null) {
                try {
                    string text = File.ReadAllText(resPath_local);
                    updateAppVars(text, false);
                } catch(Exception) {}
            }
            if(_appVarsJson == null) {
                updateAppVars(await ReadFactoryText(resPath), false);
            }
        }

        /// <summary>
        /// Null text, or text identical to the last accepted JSON, is ignored. Vars and the host
        /// prefix are replaced and each Vars.Settings entry is stored into Settings before the text
        /// is remembered. Any exception is only logged, and _appVarsJson then keeps its earlier
        /// value, so the same text can be tried again.
        /// </summary>
        public void updateAppVars(string appVarsJson, bool updateDisk) {
            if(appVarsJson == null) {
                return;
            }
            if(appVarsJson == _appVarsJson) {
                return;
            }
            try {
                Vars = AppVars.Parser.ParseJson(appVarsJson);
                _httpsHostPrefix = "https://" + Vars.HostDomain + "/";
                foreach(var pair in Vars.Settings) {
                    Settings.PutStr(pair.Key, pair.Value);
                }
                _appVarsJson = appVarsJson;
                // Only LoadVarsFromHost passes true, saving the text under persistent
                // data/AppDomainName, where readAppVars looks first.
                if(updateDisk) {
                    string resDir = Paths.Join(AppDataPath, Instance.Params.AppDomainName);
                    if(!Directory.Exists(resDir)) Directory.CreateDirectory(resDir);
                    File.WriteAllText(Paths.Join(resDir, kAppVarsFilename), appVarsJson, Encoding.UTF8);
                }
            } catch(Exception ex) {
                Debug.LogWarning(ex);
            }
        }
        /// <summary>
        /// Coroutine that fetches the vars from the host's .well-known path. A successful response
        /// is parsed and saved to disk, and an error is logged. onCompletion runs after the request
        /// ends either way.
        /// </summary>
        public System.Collections.IEnumerator LoadVarsFromHost(Action onCompletion) {
            {
                string URL = "https://" + Vars.HostDomain + "/.well-known/stargate-app-vars.json";
                using UnityWebRequest req = UnityWebRequest.Get(URL);
                yield return req.SendWebRequest();
                while(!req.isDone)
                    yield return new WaitForEndOfFrame();
                string error = req.error;
                if(req.result == UnityWebRequest.Result.Success) {
                    updateAppVars(req.downloadHandler.text, true);
                }
                if(!string.IsNullOrEmpty(error)) {
                    Debug.LogWarning("error getting " + URL + "\n" + error);
                }
            }
            onCompletion?.Invoke();
        }

        /// <summary>
        /// Each tick writes settings only if they changed, then re-arms the timer with 60 so it
        /// keeps firing.
        /// </summary>
        public override void OnTimer(ref float ioTimeRemain)
        {
            Flush();
            ioTimeRemain = 60f;
        }

        /// <summary>
        /// Flushing on removal keeps changes made since the previous tick from being lost.
        /// </summary>
        public override void OnTimerRemoved(string reason) {
            Flush();
        }

        /// <summary>
        /// Writes only when Settings.Rev differs from the revision last loaded or written, then
        /// records the new one.
        /// </summary>
        public void Flush() {
            if(_revOnDisk != Settings.Rev) {
                Settings.WriteToFile(kSettingsFilename);
                _revOnDisk = Settings.Rev;
            }
        }
        public static string GetFactoryPath(string subPath1, string subPath2 = null) {
            if(subPath2 == null) {
                return Paths.Join(Instance.FactoryPath, subPath1);
            }
            return Paths.Join(Instance.FactoryPath, subPath1, subPath2);
        }
        static string _httpsHostPrefix;

        /// <summary>
        /// Settings revision at the last load or write.
        /// </summary>
        int _revOnDisk;

        /// <summary>
        /// Last app vars JSON that parsed. Null means none yet, which is how readAppVars decides
        /// whether to keep looking.
        /// </summary>
        string _appVarsJson;



        /// <summary>
        /// The sub-path is taken relative to FactoryPath.
        /// </summary>
        public static async Task<string> ReadFactoryText(string factorySubPath, bool suppressFNF = false) {
            return await ReadAllText(GetFactoryPath(factorySubPath), suppressFNF);
        }
        public static async Task<string> ReadAllText(string absPath, bool suppressFNF = false) {
            byte[] bytes = await ReadAllBytes(absPath, suppressFNF);
            if(bytes == null) return null;
            return Encoding.UTF8.GetString(bytes);
        }
        /// <summary>
        /// The file is read within the call, so the returned task is already complete. Any read
        /// error yields null and is logged unless suppressFNF is set, and ReadAllText then returns
        /// null too.
        /// </summary>
        public static async Task<byte[]> ReadAllBytes(string absPath, bool suppressFNF = false) {
            byte[] bytes = null; try {
                bytes = File.ReadAllBytes(absPath);
            } catch(Exception) {}
            if(bytes == null && !suppressFNF) {
                Debug.LogError("failed to read " + absPath);
            }
            return bytes;
        }
    }

    public static partial class CameraEx
    {
        /// <summary>
        /// Screen.dpi can report 0 when the DPI is unknown, so any value below 1 is replaced by 96.
        /// </summary>
        public static float ScreenDPI() {
            float dpi = Screen.dpi;
            if(dpi < 1) dpi = 96;
            return dpi;
        }
        /// <summary>
        /// There are 25.4 mm per inch, so 96 dpi gives about 3.78 pixels per millimetre.
        /// </summary>
        public static float PixelsPerMM(this Camera _camera)
        {
            return ScreenDPI() / 25.4f;
        }
    }

    /*
     *
     * DOWNLOAD MANAGER
     *
     */ 
    public class Download : IDisposable
    {
        /// <summary>
        /// -1 in the byte counts means unknown until the task fills them.
        /// </summary>
        public Download(string srcURL = null) {
            SrcURL = srcURL;
            StatusMsg = null;
            BytesDownloaded = -1;
            BytesTotal = -1;
            Progress = 0;
        }
        /// <summary>
        /// Only flags a download whose status orders before Completed. DownloadTask checks the flag
        /// at its next start or callback and then marks the download Aborted.
        /// </summary>
        public void Abort() {
            if(Status < DownloadStatus.Completed) {
                AbortRequested = true;
            }
        }
        public bool IsFinished { get { return Status == DownloadStatus.Completed || Status == DownloadStatus.Aborted; } }
        public void AddHeader(string headerStr, string value) {}
        /// <summary>
        /// Without a destination folder, a private temp dir is made once per Download and reused.
        /// The folder must already exist or this throws, and DownloadMgr.Startup must have run,
        /// since the queue lives on its Instance.
        /// </summary>
        public void AddToQueue() {
            if(string.IsNullOrWhiteSpace(DstDir)) {
                if(_tmpDir == null) {
                    _tmpDir = new TempDir();
                }
                DstDir = _tmpDir.Pathname;
            }
            if(!Directory.Exists(DstDir)) {
                throw new InvalidOperationException("Download destination dir not found: " + DstDir);
            }
            DownloadMgr.Instance.AddToQueue(this);
        }
        public string DstDir;
        public string DstFilename;
        public string SrcURL;
        public DownloadStatus Status; // updated by manager thread
        public string StatusMsg; // updated by manager thread
        public long BytesDownloaded; // updated by manager thread
        public long BytesTotal; // updated by manager thread
        public float Progress; // updated by manager thread
        public string DstPathname;  // updated by manager thread

        public event Action<Download> OnStatusUpdate;

        /// <summary>Let other threads cooperate to terminate the connection</summary>
        public bool AbortRequested { get; private set; }

        /// <summary>
        /// Owned temp dir, removed by Dispose.
        /// </summary>
        TempDir _tmpDir;

        /// <summary>
        /// Turns Status into a message. The msg argument survives only for Aborted (defaulting to
        /// "Canceled") or for statuses the switch does not name. While transferring 5,000,000 of
        /// 20,000,000 bytes, Progress becomes 0.25 and the text "5 / 20 MB"; with an unknown total
        /// only "5 MB" shows and Progress is left alone. scrap is used only there, so other
        /// statuses may pass null.
        /// </summary>
        internal void pushStatus(StringBuilder scrap, string msg = null)
        {
            switch(Status) {
                case DownloadStatus.Queued:
                    msg = "Queued";
                    break;
                case DownloadStatus.WaitingOnServer:
                    msg = "Waiting for response";
                    break;
                case DownloadStatus.Transferring: {
                    float MB = 1e-6f * BytesDownloaded;
                    scrap.Clear();
                    if(BytesTotal < 0) {
                        scrap.AppendFormat("{0:0} MB", MB);
                    } else {
                        float totalMB = 1e-6f * BytesTotal;
                        Progress = (float)BytesDownloaded / (float)BytesTotal;
                        scrap.AppendFormat("{0:0} / {1:0} MB", MB, totalMB);
                    }
                    msg = scrap.ToString();
                    break;
                }
                case DownloadStatus.Unpacking:
                    msg = "Unpacking";
                    break;
                case DownloadStatus.Completed:
                    Progress = 1;
                    msg = "Completed";
                    break;
                case DownloadStatus.Aborted:
                    msg = msg ?? "Canceled";
                    break;
            }
            if(msg != null) {
                StatusMsg = msg;
                if(OnStatusUpdate != null) {
                    // Handlers receive the Download itself, so on the Unity thread they read
                    // whatever the fields hold by then, not a snapshot.
                    Runtime.EnqueueAction(() => OnStatusUpdate?.Invoke(this)); // could be called from another thread than Unity
                }
            }
        }

        public void Dispose() {
            if(_tmpDir != null) {
                _tmpDir.Dispose();
                _tmpDir = null;
            }
        }
    } // class Download

    /// <summary>
    /// Runs one download at a time on the manager's loop. One instance is reused, and DownloadSync
    /// resets its per-download state.
    /// </summary>
    internal class DownloadTask
    {
        Download _download;

        /// <summary>Download to this thread's read-through memory buffer before writing to file</summary>
        readonly byte[] _respBuf = new byte[kBufferSize];
        /// <summary>Signals when all network and file operations are complete.</summary>
        readonly ManualResetEventSlim _isFinished = new ManualResetEventSlim(false);
        /// <summary>
        /// Shared by every pushStatus call of this task.
        /// </summary>
        readonly StringBuilder _scrap = new StringBuilder(200);
        const int kBufferSize = 1024 * 16;

        HttpWebRequest _httpReq;
        HttpWebResponse _httpResp;
        Stream _respStream;
        FileStream _fileStream;

        AsyncCallback _asyncCallback;

        /// <summary>Will attempt to resume download, e.g. if server has broken HTTP/1.1 compliance</summary>
        bool _isRangeReq;
        /// <summary>
        /// Starts left. Each startDownload spends one, so a download gets at most three starts,
        /// retries included.
        /// </summary>
        int _attemptsRemaining;
        /// <summary>
        /// When true, the file is opened in Append mode and the download resumes from its length.
        /// It is cleared after a server rejects a range request.
        /// </summary>
        bool _allowResume;
        /// <summary>
        /// Tick count before which progress is not pushed. MinValue lets the first update through.
        /// </summary>
        int _nextProgressEvent;
        CancellationToken _cancel;

        /// <summary>
        /// Blocks the calling thread until the download completes or aborts. An unset DstFilename
        /// is taken from the URL's last path segment. Since resume starts on, a file already at the
        /// destination is appended to and only the rest is requested.
        /// </summary>
        public void DownloadSync(Download download, CancellationToken cancel)
        {
            _nextProgressEvent = Int32.MinValue;
            _cancel = cancel;

            // Reset before starting, because a fast failure inside startDownload sets it again.
            _isFinished.Reset();
            _attemptsRemaining = 3;
            _allowResume = true;
            _download = download;
            if(_asyncCallback == null) {
                _asyncCallback = new AsyncCallback(onResponse);
            }
            if(String.IsNullOrWhiteSpace(_download.DstFilename)) {
                _download.DstFilename = Path.GetFileName(_download.SrcURL);
            }
            _download.DstPathname = Paths.Join(download.DstDir, download.DstFilename);

            // initiate
            startDownload();

            // wait for exit which always sets _isFinished
            _isFinished.Wait();

            release(); // _download is kept: a read callback that finished the download inline may still be unwinding
        }

        /// <summary>
        /// Runs for the first attempt and for each retry. Errors here, including running out of
        /// attempts, end the download as Aborted rather than escaping.
        /// </summary>
        void startDownload()
        {
            try {
                // checked so that user callbacks can terminate download cooperatively
                if(_download.AbortRequested) {
                    _download.Status = DownloadStatus.Aborted;
                    _download.pushStatus(_scrap);
                } else {
                    if(_attemptsRemaining == 0) {
                        throw new Exception("Download retry attempts exceeded");
                    }
                    _attemptsRemaining--;

                    _httpReq = WebRequest.Create(_download.SrcURL) as HttpWebRequest;
                    // With resume on, bytes already on disk count as downloaded, so a 4096-byte
                    // partial file leads to a range request from byte 4096.
                    _fileStream = new FileStream(_download.DstPathname, _allowResume ? FileMode.Append : FileMode.Create);
                    _download.BytesDownloaded = _allowResume ? _fileStream.Length : 0;

                    if(_isRangeReq = (_download.BytesDownloaded > 0)) {
                        _httpReq.AddRange(_download.BytesDownloaded);
                    }

                    _download.Status = DownloadStatus.WaitingOnServer;
                    _download.pushStatus(_scrap);
                    _httpReq.BeginGetResponse(_asyncCallback, this);
                }
            } catch(WebException httpErr) {
                pushAbort("Connection error", httpErr.ToString());
            } catch(Exception appErr) {
                pushAbort("Error", appErr.ToString());
            }
            // Only an early abort or error finishes here; otherwise a callback sets the event
            // later.
            if(_download.IsFinished) {
                _isFinished.Set();
            }
        }

        /// <summary>
        /// One callback serves both the response and each stream read, and the current Status tells
        /// which completion it is.
        /// </summary>
        void onResponse(IAsyncResult result)
        {
            bool retry = false; try {
                // Manager shutdown is seen here, so a running transfer stops at its next callback.
                if(_cancel.IsCancellationRequested) {
                    pushAbort("Aborted", "DownloadMgr shutting down");
                } else if(_download.AbortRequested) {
                    _download.Status = DownloadStatus.Aborted;
                    _download.pushStatus(_scrap);
                } else {
                    bool reportProgress = true;
                    switch(_download.Status) {
                        case DownloadStatus.WaitingOnServer:
                            _httpResp = _httpReq.EndGetResponse(result) as HttpWebResponse;

                            // A server that ignores the range sends the whole body, so the partial
                            // file is truncated and counting restarts at zero.
                            if(_isRangeReq) {
                                if(_httpResp.StatusCode != HttpStatusCode.PartialContent) {
                                    _fileStream.Close(); _fileStream.Dispose(); // re-create inits to zero length
                                    _fileStream = new FileStream(_download.DstPathname, FileMode.Create);
                                    _download.BytesDownloaded = 0;
                                }
                            }
                            _respStream = _httpResp.GetResponseStream();
                            // The total is what is already on disk plus the announced length, for
                            // example 4096 + 10000 = 14096. A missing length leaves it at -1.
                            _download.BytesTotal = _httpResp.ContentLength < 0 ? -1 : _download.BytesDownloaded + _httpResp.ContentLength;
                            _download.Status = DownloadStatus.Transferring;
                            break;
                        case DownloadStatus.Transferring: {
                            // Zero bytes read means the body has ended.
                            int nRead = _respStream.EndRead(result);
                            if(nRead > 0) {
                                _download.BytesDownloaded += nRead;
                                _fileStream.Write(_respBuf, 0, nRead);
                            } else {
                                _fileStream.Flush(); // the file is read as soon as Completed is seen
                                _download.Status = DownloadStatus.Completed;
                            }
                            break;
                        }
                        // Other statuses do no work and push nothing.
                        default:
                            reportProgress = false;
                            break;
                    }
                    // Transfer progress goes out at most once per 300 ms of tick count, while
                    // completion is always pushed.
                    if(_download.Status == DownloadStatus.Transferring) {
                        int now = Environment.TickCount;
                        // don't flood the main thread with notifications
                        if(now < _nextProgressEvent) {
                            reportProgress = false;
                        } else {
                            _nextProgressEvent = now + 300;
                        }
                    }
                    if(reportProgress) {
                        _download.pushStatus(_scrap);
                    }
                    if(_download.Status == DownloadStatus.Transferring) {
                        _respStream.BeginRead(_respBuf, 0, _respBuf.Length, _asyncCallback, this); // last: its callback may run on another thread at once
                    }
                }
            } catch(WebException httpErr) {
                // Each failure maps to a user-facing message. Only a refused range request avoids
                // the abort.
                string statusMsg = "Connection error";
                _httpResp = httpErr.Response as HttpWebResponse;
                switch(_httpResp?.StatusCode) {
                }
                switch(httpErr.Status) {
                    case WebExceptionStatus.Success:
                        statusMsg = "Strange error";
                        break;
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ConnectFailure:
                        statusMsg = "Network unavailable";
                        break;
                    case WebExceptionStatus.ProtocolError:
                        // server may refuse the range request, restart from zero
                        if(_isRangeReq) {
                            // Resume is turned off, so the retry opens the file with Create and
                            // asks for the whole body.
                            _allowResume = false; retry = true;
                        } else {
                            statusMsg = "Fetch error";
                        }
                        break;
                    case WebExceptionStatus.Timeout:
                        statusMsg = "Server unresponsive";
                        break;
                    default:
                        statusMsg = "Connection error";
                        break;
                }
                if(!retry) pushAbort(statusMsg, httpErr.ToString());
            } catch(Exception appErr) {
                pushAbort("Error", appErr.ToString());
            }

            // The retry starts on freshly released resources and spends another attempt.
            if(retry) {
                release();
                startDownload();
            }
            if(_download.IsFinished) {
                _isFinished.Set();
            }
        }

        /// <summary>
        /// The short statusMsg goes to the UI, while the full exception text goes only to the log.
        /// </summary>
        void pushAbort(string statusMsg, string logMsg)
        {
            _download.Status = DownloadStatus.Aborted;
            Debug.LogWarning("Download aborted: " + logMsg);
            _download.pushStatus(_scrap, statusMsg);
        }

        /// <summary>
        /// Nulls each handle after closing it, so a retry or the next download starts clean and a
        /// second call does nothing.
        /// </summary>
        void release()
        {
            // HttpWebRequest unsupported on Android! https://forum.unity.com/threads/webrequest-unsupportedprotocol-android.1004639/

            if(_httpReq != null) {
                _httpReq.Abort();
                _httpReq = null;
            }
            if(_httpResp != null) {
                _httpResp.Close(); _httpResp.Dispose(); _httpResp = null;
            }
            if(_respStream != null) {
                _respStream.Close(); _respStream.Dispose(); _respStream = null;
            }
            if(_fileStream != null) {
                _fileStream.Close(); _fileStream.Dispose(); _fileStream = null;
            }
        }
    } // class DownloadTask

    /// <summary>
    /// Owns the single background download loop, which Startup and Shutdown bracket.
    /// </summary>
    public class DownloadMgr
    {
        public static DownloadMgr Instance;
        readonly TempDir TempDir = new TempDir();
        ManualResetEventSlim _stopped = new ManualResetEventSlim(false); // initially not signalled
        readonly CancellationTokenSource _ctx = new CancellationTokenSource();
        readonly ConcurrentQueue<Download> _downloadQueue = new ConcurrentQueue<Download>();
        /// <summary>
        /// Counts queued items so the loop sleeps while the queue is empty. It is released once per
        /// enqueue.
        /// </summary>
        readonly SemaphoreSlim _downloadQueueCount = new SemaphoreSlim(0); // initially not signalled

        /// <summary>
        /// TempDir.Startup runs before the constructor, whose field initializer creates a TempDir.
        /// handleQueue is not awaited: it moves to a background context and keeps running there.
        /// </summary>
        public static void Startup()
        {
            if(Instance != null) return;
            DrabeTo.TempDir.Startup();
            Instance = new DownloadMgr();
            Instance.handleQueue();
        }

        public static void Shutdown()
        {
            if(Instance == null) return;
            Instance.shutdown();
            Instance = null;
        }

        /// <summary>
        /// Blocks the caller until the loop exits. A download in progress stops at its next
        /// callback, when DownloadTask sees the cancelled token.
        /// </summary>
        void shutdown()
        {
            _ctx.Cancel(); // posts notifications, exits loops, cleanup at edge of loop
            _stopped.Wait();
            _stopped.Dispose(); // clean up the event
            TempDir.Dispose(); // delete any tmp directories of downloads w/o a destination
        }

        /// <summary>
        /// The Queued status push uses no scratch builder, hence null.
        /// </summary>
        public void AddToQueue(Download download)
        {
            download.Status = DownloadStatus.Queued;
            download.pushStatus(null);

            _downloadQueue.Enqueue(download);
            _downloadQueueCount.Release(); // wake up the thread if sleeping
        }

        /// <summary>
        /// Downloads run strictly one after another, since DownloadSync blocks the loop. Cancelling
        /// makes the semaphore wait throw, which ends the loop and signals _stopped for shutdown.
        /// </summary>
        async void handleQueue()
        {
            await Await.BackgroundSyncContext();

            // once stop is requested, work continues until next item is dequeued and then we exit 
            DownloadTask dt = null; try {
                CancellationToken cancel = _ctx.Token;
                while(!_ctx.IsCancellationRequested) { // so that no further items are dequeued as soon as exit is requested
                    _downloadQueueCount.Wait(cancel);

                    // one item per signal
                    Download download;
                    // Because there is one release per enqueue, a wake-up normally finds an item.
                    if(_downloadQueue.TryDequeue(out download)) {
                        // Created on the first item and reused for every later one.
                        if(dt == null) {
                            dt = new DownloadTask();
                        }
                        dt.DownloadSync(download, cancel);
                    }
                }
            } catch(OperationCanceledException) {}
            _stopped.Set();
        }

    }

    /// <summary>
    /// A UI Graphic that draws nothing yet can still be hit by raycasts, for example to catch input
    /// over an area.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    public class GraphicRaycastTarget : Graphic
    {
    	/// <summary>
    	/// Both dirty overrides skip rebuild requests and the mesh is left empty, so nothing is
    	/// ever drawn.
    	/// </summary>
    	public override void SetMaterialDirty() { return; }
    	public override void SetVerticesDirty() { return; }
    	protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    /// <summary>
    /// Values live under 1-based IDs: ID n is _values[n - 1] and 0 means none. Released slots are
    /// reset to default and their IDs kept as tombstones for reuse, so IDs stay stable and the list
    /// only shrinks through Clear.
    /// </summary>
    public class ListStore<T> : IAllocator<T>, IEnumerable<T>
    {
        public ListStore(int initialSize = 0) {
            _values = new List<T>(initialSize);
        }
        /// <summary>
        /// Counts live values only, so 5 slots with 2 released gives 3.
        /// </summary>
        public int Count { get { return _values.Count - (_tombstones?.Count ?? 0); } }
        /// <summary>
        /// Does not check tombstones, so a released ID returns default.
        /// </summary>
        public T this[int valueID] { get { return _values[valueID - 1]; } }
        public void Clear() {
            _values.Clear();
            _tombstones?.Clear();
        }
        /// <summary>
        /// The HashSet ignores repeats, so releasing the same ID twice still leaves Count right.
        /// </summary>
        public void Release(int valueID) {
            _values[valueID - 1] = default;
            if(_tombstones == null) {
                _tombstones = new HashSet<int>();
            }
            _tombstones.Add(valueID);
        }
        /// <summary>
        /// Pass 0 to allocate. A released ID is reused if there is one (whichever the set yields
        /// first); otherwise the value is appended and gets ID Count. Any other ID overwrites in
        /// place. Returns true only when an ID was assigned. For example, a and b upserted into an
        /// empty store get IDs 1 and 2, and after Release(1) the next Upsert with 0 gets ID 1
        /// again.
        /// </summary>
        public bool Upsert(ref int valueID, in T value)
        {
            bool added = false;
            if(valueID == 0 && (_tombstones?.Count ?? 0) > 0) {
                var it = _tombstones.GetEnumerator();
                if(it.MoveNext()) {
                    valueID = it.Current;
                }
                _tombstones.Remove(valueID);
                added = true;
            }
            if(valueID == 0) {
                _values.Add(value);
                valueID = _values.Count;
                added = true; 
            } else {
                _values[valueID - 1] = value;
            }
            return added;
        }
        /// <summary>
        /// Valid IDs run from 1 to the list length and must not be tombstoned.
        /// </summary>
        public bool IsActiveValueID(int valueID) {
            if(valueID <= 0 || valueID > _values.Count || (_tombstones != null && _tombstones.Contains(valueID))) {
                return false;
            }
            return true;
        }
        IEnumerator IEnumerable.GetEnumerator() { return new ListStoreEnumerator<T>(this); }
        IEnumerator<T> IEnumerable<T>.GetEnumerator() { return new ListStoreEnumerator<T>(this); }
        bool IAllocator<T>.Upsert(ref int valueID, in T value) { return Upsert(ref valueID, in value); }

        /// <summary>
        /// Internal so ListStoreEnumerator can walk them. The set is created on the first Release.
        /// </summary>
        internal readonly List<T> _values;
        internal HashSet<int> _tombstones;
    }

    /// <summary>
    /// Visits live values in ID order, skipping released slots.
    /// </summary>
    public class ListStoreEnumerator<T> : IEnumerator<T>
    {
        public ListStoreEnumerator(ListStore<T> store) {
            _store = store; _currentIdx = -1; // "Current is undefined at [idx] 0", MoveNext is required to move it to the first record
        }
        public void Dispose() { }
        public void Reset() { _currentIdx = -1; }
        /// <summary>
        /// Index -1 steps to 0, which is never active, so the scan begins at ID 1. After the end
        /// the index is parked at kEOL, so further calls return false until Reset.
        /// </summary>
        public bool MoveNext()
        {
            if(_currentIdx == kEOL) return false;
            _currentIdx++;
            while(_currentIdx <= _store._values.Count) {
                if(_store.IsActiveValueID(_currentIdx)) {
                    return true;
                }
                _currentIdx++;
            }
            _currentIdx = kEOL;
            return false;
        }
        object IEnumerator.Current { get { return Current; } }
        /// <summary>
        /// Current is default before the first MoveNext and after the end.
        /// </summary>
        public T Current { get { return _currentIdx <= 0 ? default : _store[_currentIdx]; } }

        const int kEOL = -55;
        readonly ListStore<T> _store;
        int _currentIdx;
    }
    
    /// <summary>
    /// Sparse counterpart keyed directly by ID through a Dictionary. The indexer throws for absent
    /// IDs, while TryGetValue does not.
    /// </summary>
    public class MapStore<T> : IMapStore<T>
    {
        public MapStore(int initialSize = 0) {
            _vmap = new Dictionary<int, T>(initialSize);
        }
        public int Count { get { return _vmap.Count; } }
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void Clear() { _vmap.Clear(); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public bool Remove(int valueID) { return _vmap.Remove(valueID); }
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public bool TryGetValue(int valueID, out T value) { return _vmap.TryGetValue(valueID, out value); }
        public T this[int valueID] { get { return _vmap[valueID]; } }
        [MethodImpl(MethodImplOptions.AggressiveInlining)] public void Upsert(int valueID, in T value) { _vmap[valueID] = value; }
        void IMapStore<T>.Upsert(int valueID, in T value) { Upsert(valueID, in value); }

        readonly Dictionary<int, T> _vmap;
    }
}
