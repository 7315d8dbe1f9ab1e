// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest (a real HTTP GET with HttpClient on a
// background task, its result taken on the main thread when the core ticks the operation), UnityWebRequestAssetBundle (downloads a
// bundle into the Caching folder, or loads the cached version without network), DownloadHandlerAssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		readonly string url;
		internal readonly DownloadHandlerAssetBundle handler;
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get; private set; }
		public bool isDone { get; private set; }

		// Written by the background task; the finished result is read on the main thread.
		long received, expected = -1;
		volatile Dictionary<string, string> headers;
		volatile bool finished;
		long status;
		string failure;
		bool networkFailure;
		CancellationTokenSource cancel;
		UnityWebRequestAsyncOperation operation;

		internal UnityWebRequest(string url, DownloadHandlerAssetBundle handler)
		{
			this.url = url;
			this.handler = handler;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (operation != null)
				return operation;
			operation = new UnityWebRequestAsyncOperation(this);
			if (handler.hash.isValid && Caching.IsVersionCached(url, handler.hash))
			{
				handler.file = Caching.FileFor(url, handler.hash);
				finished = true;
			}
			else
			{
				cancel = new CancellationTokenSource();
				Task.Run(() => Download(cancel.Token));
			}
			return operation;
		}

		async Task Download(CancellationToken token)
		{
			try
			{
				using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
				{
					status = (long)response.StatusCode;
					Dictionary<string, string> all = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (var h in response.Headers.Concat(response.Content.Headers))
						all[h.Key] = string.Join(", ", h.Value);
					headers = all;
					Interlocked.Exchange(ref expected, response.Content.Headers.ContentLength ?? -1);
					MemoryStream body = new MemoryStream();
					using (Stream stream = await response.Content.ReadAsStreamAsync(token))
					{
						byte[] buffer = new byte[16384];
						int n;
						while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
						{
							body.Write(buffer, 0, n);
							Interlocked.Add(ref received, n);
						}
					}
					if (status >= 400)
						failure = "HTTP/1.1 " + status + " " + response.ReasonPhrase;
					else
						handler.Receive(body.ToArray(), url);
				}
			}
			catch (OperationCanceledException)
			{
				failure = "Request aborted";
				networkFailure = true;
			}
			catch (Exception e)
			{
				failure = "Cannot connect to destination host (" + e.Message + ")";
				networkFailure = true;
			}
			finished = true;
		}

		// Each frame on the main thread (the core ticks the operation): progress, and the result once in.
		internal void Poll()
		{
			long total = Interlocked.Read(ref expected);
			operation.progress = total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f;
			if (finished)
				Finish();
		}

		void Finish()
		{
			if (isDone)
				return;
			responseCode = status;
			error = failure;
			isNetworkError = networkFailure;
			isHttpError = !networkFailure && status >= 400;
			isDone = true;
			operation.SetDone();
		}

		public string GetResponseHeader(string name)
		{
			Dictionary<string, string> all = headers;
			string value = null;
			if (all != null)
				all.TryGetValue(name, out value);
			return value;
		}

		public void Abort()
		{
			if (operation == null || isDone)
				return;
			if (cancel != null)
				cancel.Cancel();
			failure = "Request aborted";
			networkFailure = true;
			Finish();
		}

		public void Dispose()
		{
			Abort();
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; private set; }

		internal UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		internal override void Tick()
		{
			webRequest.Poll();
		}
	}

	public static class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash)
		{
			return new UnityWebRequest(uri, new DownloadHandlerAssetBundle(hash));
		}
	}

	public class DownloadHandlerAssetBundle
	{
		internal readonly Hash128 hash;
		internal string file;	// the cached copy when there is one
		byte[] data;

		internal DownloadHandlerAssetBundle(Hash128 hash)
		{
			this.hash = hash;
		}

		// Called on the download task with the whole body of a successful response; a valid bundle
		// is stored in the cache under its hash (when the hash is set).
		internal void Receive(byte[] body, string url)
		{
			data = body;
			if (!hash.isValid || !AssetBundle.IsBundleText(Lines(body)))
				return;
			string path = Caching.FileFor(url, hash);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, body);
			file = path;
		}

		static string[] Lines(byte[] body)
		{
			return Encoding.UTF8.GetString(body).Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
		}

		// Made on the main thread; null when the data is no bundle.
		public static AssetBundle GetContent(UnityWebRequest www)
		{
			DownloadHandlerAssetBundle handler = www.handler;
			if (handler.file != null)
				return AssetBundle.LoadFromFile(handler.file);
			return handler.data != null ? AssetBundle.Parse(Lines(handler.data)) : null;
		}
	}
}
