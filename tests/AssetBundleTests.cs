/*
 * Exercises the bundle loader, the main manifest and the bundle manager against bundle text files
 * written to a temporary folder and served by an HttpListener on a loopback port. The constructor
 * resets the framework, writes two bundles plus a manifest named after the platform, starts the
 * listener loop on the thread pool and registers one localized and one non-localized managed
 * bundle. Listen records every requested path, found or not, so tests count downloads through
 * Requests. Each test drives frames with RunUntil until its callback or state arrives, and Dispose
 * closes the listener, resets the host and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using OBTAVEL;
using OBTAVEL.AssetBundles;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Languages;

// Asset bundles against a loopback HTTP server serving bundle text files from a temp folder.
[Collection("engine")]
public class AssetBundleTests : IDisposable
{
	/// <summary>
	/// Hash the manifest lists for English.locale; the StaticAwake test expects the English bundle
	/// to be cached under exactly this value.
	/// </summary>
	const string manifest_hash_en = "0000000000000000000000000000000a";
	/// <summary>
	/// A new folder for each test instance, so served files and cached versions start empty every
	/// time; Dispose deletes it.
	/// </summary>
	readonly string root = Path.Combine(Path.GetTempPath(), "fwscenes-bundles-" + Guid.NewGuid().ToString("N"));
	readonly HttpListener listener = new HttpListener();
	/// <summary>
	/// Paths of all requests in arrival order, 404s included; the listener's thread-pool task
	/// appends while tests read, so every access locks it.
	/// </summary>
	readonly List<string> requests = new List<string>();
	readonly string url;

	public AssetBundleTests()
	{
		Framework.Reset();
		Host.Platform = RuntimePlatform.Android;
		Directory.CreateDirectory(Path.Combine(root, "www"));
		// Cached versions go under the temp folder, so no test sees another test's cache.
		Caching.CachePath = Path.Combine(root, "cache");
		Serve("English.locale", "bundle English.locale\nclip hello 1.5");
		Serve("Englishnonlanguage.locale", "bundle Englishnonlanguage.locale\nclip engine 2");
		// The manifest lists each bundle by file name with a hash; English.locale takes the
		// constant above.
		Serve("Android", "bundle Android\nbundle English.locale " + manifest_hash_en +
			  "\nbundle Russian.locale 0000000000000000000000000000000c\nbundle German.locale 0000000000000000000000000000000d" +
			  "\nbundle Englishnonlanguage.locale 0000000000000000000000000000000b");

		// Binding port 0 lets the system pick a free loopback port; the probe is stopped at once
		// so the HttpListener can take that port for its prefix.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		listener.Prefixes.Add(url + "/");
		listener.Start();
		// The loop runs in the background for the whole test and ends when Dispose closes the
		// listener.
		Task.Run(Listen);

		var settings = BundlesManager.Init();
		// Manifest checks start off; tests that need the manifest switch manifest_state
		// themselves.
		settings.manifest_state = ManifestLogic.Disabled;
		settings.update_manifest_delay = 0;
		// Bundle 0 is localized, so its file is requested as 'English.locale'; bundle 1 is
		// requested as 'Englishnonlanguage.locale', as the StaticAwake test shows.
		settings.bundles = new[]
		{
			new ManagedBundle(new PathInfo(url, ".locale")) { localized = true },
			new ManagedBundle(new PathInfo(url, "nonlanguage.locale"))
		};
	}

	public void Dispose()
	{
		// Closing the listener makes the pending GetContextAsync fail, which ends Listen.
		listener.Close();
		Host.Reset();
		Directory.Delete(root, true);
	}

	void Serve(string name, string text) { File.WriteAllText(Path.Combine(root, "www", name), text); }

	async Task Listen()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = await listener.GetContextAsync(); } catch { return; }
			var path = context.Request.Url.AbsolutePath.TrimStart('/');
			// Recorded before the file lookup, so requests for missing files are counted too.
			lock (requests) requests.Add(path);
			var file = Path.Combine(root, "www", path);
			if (File.Exists(file))
			{
				var body = File.ReadAllBytes(file);
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
			}
			else
				context.Response.StatusCode = 404;
			context.Response.Close();
		}
	}

	/// <summary>
	/// A copy taken under the lock, so assertions see a stable snapshot while the listener keeps
	/// appending.
	/// </summary>
	string[] Requests { get { lock (requests) return requests.ToArray(); } }

	// Frames until the condition holds; downloads finish on real time (the first one is slow).
	static void RunUntil(Func<bool> done)
	{
		// At most fifteen seconds of real time; after that the final assertion fails the test
		// instead of hanging.
		var end = DateTime.UtcNow.AddSeconds(15);
		while (!done() && DateTime.UtcNow < end)
		{
			Host.Frame();
			// The short sleep gives the listener thread and the download time to progress between
			// frames.
			Thread.Sleep(2);
		}
		Assert.True(done());
	}

	/// <summary>
	/// Tests compare a SetVersion(n) download with Version(n), a hash whose last part is n.
	/// </summary>
	static Hash128 Version(uint v) { return new Hash128(0, 0, 0, v); }

	[Fact]
	public void MainManifest_States_AndVersionCounter()
	{
		AssetBundleManifest got = null;
		bool answered = false;
		// With manifest checks disabled the callback runs synchronously with null and the state
		// becomes NotFound.
		MainManifest.GetManifest(m => { got = m; answered = true; });
		Assert.True(answered);
		Assert.Null(got);
		Assert.Equal(MainManifest.State.NotFound, MainManifest.GetState());

		// Enabled and online: the counter is bumped and version 1 * (1 + 1) is downloaded once.
		typeof(MainManifest).GetField("manifest_state", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, MainManifest.State.Empty);
		// With the private state set back to Empty through reflection and checks enabled, the next
		// GetManifest starts a real download.
		BundlesManager.settings.manifest_state = ManifestLogic.CheckAll;
		int calls = 0;
		// Both requests are made before the download ends; they share it, both callbacks run when
		// it finishes and the server sees one request.
		MainManifest.GetManifest(m => { got = m; calls++; });
		MainManifest.GetManifest(m => calls++);
		Assert.Equal(1, PlayerPrefs.GetInt("MainManifestCacheVersion"));
		RunUntil(() => calls == 2);
		Assert.Equal(MainManifest.State.Loaded, MainManifest.GetState());
		Assert.Contains("Russian.locale", got.GetAllAssetBundles());
		Assert.True(Caching.IsVersionCached(url + "/Android", Version(2)));
		// Once loaded the callback runs synchronously: calls goes from 2 to 3 without a frame.
		MainManifest.GetManifest(m => calls++);
		Assert.Equal(3, calls);

		// Unloaded and offline: the same counter, so the cached copy is read without a request.
		MainManifest.Unload();
		Host.InternetReachability = NetworkReachability.NotReachable;
		MainManifest.GetManifest(m => got = m);
		RunUntil(() => MainManifest.GetState() == MainManifest.State.Loaded);
		Assert.NotNull(got);
		// The whole test made a single request, for the manifest.
		Assert.Equal(new[] { "Android" }, Requests);
		Assert.Equal(1, PlayerPrefs.GetInt("MainManifestCacheVersion"));
	}

	[Fact]
	public void BundlesManager_StaticAwake_LoadsAwakeBundlesInTurn_WithManifestHashes()
	{
		// CheckHashVersion loads the manifest first, which is why 'Android' is the first request.
		BundlesManager.settings.manifest_state = ManifestLogic.CheckHashVersion;
		foreach (var b in BundlesManager.settings.bundles) b.awakePrepare = true;
		BundlesManager.StaticAwake();
		// prepareNowIndex reaching 2 means both awake bundles, indexes 0 and 1, were prepared one
		// after the other.
		RunUntil(() => BundlesManager.prepareNowIndex == 2);
		Assert.Equal(new[] { "Android", "English.locale", "Englishnonlanguage.locale" }, Requests);
		Assert.True(BundlesManager.GetBundle(0).isLoaded && BundlesManager.GetBundle(1).isLoaded);
		// Cached under English with the hash the manifest gives English.locale, not a plain
		// version number.
		Assert.True(BundlesManager.GetBundle(0).IsCached(Language.English, Hash128.Parse(manifest_hash_en)));
		Assert.Same(BundlesManager.GetBundle(1), BundlesManager.GetBundle("nonlanguage.locale"));
	}

	[Fact]
	public void ManagedBundle_Loads_ReusesLoaded_LoadsAssets_Unloads()
	{
		var bundle = BundlesManager.GetBundle(BundlesManager.nonLocalizedBundle);
		Assert.Equal("nonlanguage.locale", bundle.name);
		// A first load and unload puts the bundle in the cache, so every later load in this test
		// reads from it.
		bundle.LoadAsync();
		RunUntil(() => bundle.isLoaded);
		bundle.Unload(true);

		AssetBundle first = null, second = null;
		bundle.OnComplete(b => first = b).LoadAsync();
		RunUntil(() => bundle.isLoaded);
		// Load on an already loaded bundle returns the same AssetBundle the callback got.
		Assert.Same(first, bundle.Load());
		Assert.Equal(1f, bundle.progress);
		Assert.True(bundle.IsCached(Language.English, Version(1)));
		AudioClip clip;
		Assert.True(bundle.TryLoadAsset("engine", out clip));
		Assert.Equal(2f, clip.length, 2);
		// 'hello' is in the other bundle's file, so it is not found here.
		Assert.False(bundle.TryLoadAsset<AudioClip>("hello", out _));

		// Unloading with true also destroys the loaded assets: the clip compares false afterwards
		// and can't be loaded again.
		bundle.Unload(true);
		Assert.False(bundle.isLoaded);
		Assert.False(clip);
		Assert.False(bundle.TryLoadAsset("engine", out clip));

		// Loaded again from the cache; then the loaded bundle of that name is handed out again.
		bundle.OnComplete(b => first = b).LoadAsync();
		RunUntil(() => bundle.isLoaded);
		// Asked again while loaded, the callback runs synchronously with the same AssetBundle, so
		// no frame is needed before the check.
		bundle.OnComplete(b => second = b).LoadAsync();
		Assert.Same(first, second);
		Assert.Single(Requests);
		// Equality goes by path, not reference: a new instance with the same path compares equal.
		Assert.True(bundle == new ManagedBundle(new PathInfo(url, "nonlanguage.locale")));
		Assert.False(bundle == BundlesManager.GetBundle(0));
	}

	[Fact]
	public void ManagedBundle_AsSceneOffer_UnloadsOffItsScenes_PreloadsOnThem()
	{
		foreach (var name in new[] { "InitScene", "MainMenu", "Game" })
			Host.RegisterScene(name, () => { });
		SceneManager.LoadScene("Game");
		// One frame lets the scene load take effect before the bundle is tied to it.
		Host.Frame();
		var bundle = BundlesManager.GetBundle(BundlesManager.localizedBundle);
		bundle.dependentScenesArray = new[] { "Game" };
		bundle.unloadOnOtherScenes = true;
		bundle.OnComplete(b => { }).LoadAsync();
		RunUntil(() => bundle.isLoaded);
		// Once loaded, a bundle with dependent scenes is found among the scene loader's offers,
		// through which it hears scene switches.
		Assert.Same(bundle, SceneLoaderBase.FindOffer<ManagedBundle>());

		SceneLoaderBase.SwitchToScene("MainMenu", TransitionMethod.Immediately);
		RunUntil(() => !SceneLoaderBase.IsLoadingLevel());
		// Leaving its only dependent scene unloads it, because unloadOnOtherScenes is set.
		Assert.False(bundle.isLoaded);

		// Back to its scene it loads within the transition, before the scene is there.
		bool loaded_before = false;
		// The callback records whether the old scene is still active when the bundle finishes
		// loading.
		bundle.OnComplete(b => loaded_before = SceneManager.GetActiveScene().name == "MainMenu");
		SceneLoaderBase.SwitchToScene("Game", TransitionMethod.Immediately);
		RunUntil(() => !SceneLoaderBase.IsLoadingLevel());
		Assert.True(bundle.isLoaded && loaded_before);
	}

	[Fact]
	public void Download_IsCached_ServedOffline_OlderVersionsCleared()
	{
		var results = new List<AssetBundle>();
		var path = url + "/English.locale";
		new LoadAssetBundle(path).SetVersion(1).OnComplete(results.Add).LoadAsync();
		RunUntil(() => results.Count == 1);
		Assert.True(results[0]);
		Assert.True(Caching.IsVersionCached(path, Version(1)));

		// Offline, the same version is served from the cache: the request count stays one.
		Host.InternetReachability = NetworkReachability.NotReachable;
		new LoadAssetBundle(path).SetVersion(1).OnComplete(results.Add).LoadAsync();
		RunUntil(() => results.Count == 2);
		Assert.True(results[1]);
		Assert.Single(Requests);

		Host.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		// Back online, version 2 is downloaded and version 1 is no longer found in the cache.
		new LoadAssetBundle(path).SetVersion(2).OnComplete(results.Add).LoadAsync();
		RunUntil(() => results.Count == 3);
		Assert.True(Caching.IsVersionCached(path, Version(2)));
		Assert.False(Caching.IsVersionCached(path, Version(1)));
	}

	[Fact]
	public void Download_404_NullOrUpdateDialogue_BrokenRetriedThenTryLaterDialogue()
	{
		var results = new List<AssetBundle>();
		// A 404 with the update dialogue disallowed completes with null and shows no panel.
		new LoadAssetBundle(url + "/Missing.locale").AllowUpdateApp(false).OnComplete(results.Add).LoadAsync();
		RunUntil(() => results.Count == 1);
		Assert.Null(results[0]);
		Assert.False(WarningPanel.IsShown);

		// A download that is no bundle is logged and retried 3 s later; the second one asks to
		// try later, and accepting quits.
		Serve("Broken.locale", "broken");
		var loader = new LoadAssetBundle(url + "/Broken.locale");
		loader.OnComplete(results.Add).LoadAsync();
		// Missing.locale made the first request and Broken.locale's first download the second.
		RunUntil(() => Requests.Length == 2);
		// One second is short of the 3 s retry delay, so no panel yet.
		Host.Run(1f);
		Assert.False(WarningPanel.IsShown);
		RunUntil(() => WarningPanel.IsShown);
		// Missing.locale once, Broken.locale twice.
		Assert.Equal(3, Requests.Length);
		Host.Click(GameObject.Find("AcceptButton"));
		Assert.True(Host.QuitRequested);
		Assert.False(WarningPanel.IsShown);
		// After the loader is disposed, 110 frames bring no further retry: the count stays 3.
		loader.Dispose();
		for (int i = 0; i < 110; i++) Host.Frame();
		Assert.Equal(3, Requests.Length);

		// With the dialogue allowed a missing version asks to update the application, once.
		new LoadAssetBundle(url + "/Missing.locale").OnComplete(results.Add).LoadAsync();
		// This 404 opens the update dialogue instead of completing; 110 frames later the message
		// is unchanged and only one more request was made.
		RunUntil(() => WarningPanel.IsShown);
		for (int i = 0; i < 110; i++) Host.Frame();
		Assert.StartsWith("A new version", GameObject.Find("Message").GetComponent<UnityEngine.UI.Text>().text);
		Assert.Equal(4, Requests.Length);
		// Only the first Missing.locale load called back; the broken and update-dialogue loads
		// never did.
		Assert.Single(results);
	}

	[Fact]
	public void Download_WaitsForTheNetwork_ShowingTheWaitingText()
	{
		AssetBundle result = null;
		// Offline before the load starts, so the download waits without sending a request.
		Host.InternetReachability = NetworkReachability.NotReachable;
		var loader = new LoadAssetBundle(url + "/English.locale").OnComplete(b => result = b);
		loader.LoadAsync();
		Host.Run(1f);
		Assert.Empty(Requests);
		Assert.True(WarningPanel.IsShown);
		Assert.Equal(NetworkReachabilityHandler.LangTextWaitNetworcConnection(),
					 GameObject.Find("Message").GetComponent<UnityEngine.UI.Text>().text);

		Host.InternetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
		// When the network returns, the waiting download goes ahead, completes and hides the
		// panel.
		RunUntil(() => result);
		Assert.False(WarningPanel.IsShown);
		Assert.True(loader.isDone);
	}

	[Fact]
	public void LocalLoad_FromAFilePath_AsyncSyncAndMissing()
	{
		var file = Path.Combine(root, "www", "English.locale");
		var results = new List<AssetBundle>();
		var loader = new LoadAssetBundle(file);
		// A plain file path is no URL, so the bundle is read from disk and the HTTP server sees
		// nothing.
		Assert.False(loader.IsValidURL());
		loader.OnComplete(results.Add).LoadAsync();
		RunUntil(() => loader.isDone);
		Assert.Equal("English.locale", results.Single().name);

		// Load reads synchronously, returns the bundle and passes the same instance to the
		// callback.
		var bundle = new LoadAssetBundle(file).OnComplete(results.Add).Load();
		Assert.Same(bundle, results[1]);
		Assert.True(bundle.LoadAsset<AudioClip>("hello"));

		// A missing file completes with null rather than throwing.
		new LoadAssetBundle(file + ".none").OnComplete(results.Add).LoadAsync();
		RunUntil(() => results.Count == 3);
		Assert.Null(results[2]);
		Assert.Empty(Requests);
	}

	[Fact]
	public void LocalizationBundles_TakeTheLanguagesFromTheManifest()
	{
		BundlesManager.settings.manifest_state = ManifestLogic.CheckLanguages;
		// The list starts with English alone; English.locale in the manifest does not add a second
		// English entry.
		OBTAVELSettings.settings.available_languages = new[] { Language.English };
		new LocalizationBundles();
		RunUntil(() => MainManifest.GetState() == MainManifest.State.Loaded);
		// Local storage first, then the manifest's "<Language>.locale" names; others are skipped.
		Assert.Equal(new[] { Language.English, Language.Russian, Language.German },
					 OBTAVELSettings.settings.available_languages);
	}
}
