// Stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest over HttpClient.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError }
		static readonly HttpClient _http = new HttpClient();

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public long responseCode { get; private set; }
		public Result result { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			Task.Run(async () => {
				try {
					// Always sends a GET whatever method holds, unlike Unity, which sends the
					// request with its own method.
					using var resp = await _http.GetAsync(url);
					responseCode = (long)resp.StatusCode;
					var data = await resp.Content.ReadAsByteArrayAsync();
					if (downloadHandler != null) downloadHandler.data = data;
					if (resp.IsSuccessStatusCode) result = Result.Success;
					else { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; }
				} catch (Exception e) {
					result = Result.ConnectionError;
					error = e.InnerException?.Message ?? e.Message;
				}
				Player.Post(() => { isDone = true; op.complete(); });
			});
			return op;
		}

		/// <summary>
		/// Empty here; Unity's Dispose frees the request's native resources.
		/// </summary>
		public void Dispose() { }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class DownloadHandler : IDisposable
	{
		public byte[] data { get; internal set; }
		public string text => data == null ? null : Encoding.UTF8.GetString(data);
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }
}
