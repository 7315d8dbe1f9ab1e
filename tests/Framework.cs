using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OBTAVEL;
using OBTAVEL.AssetBundles;
using OBTAVEL.Audio;
using OBTAVEL.SceneManagement;
using UnityEngine;

// A new run of the application for each test: the engine reset, and the framework's static state
// that outlives Host.Reset (settings, scene loader, manifest, bundle queue, audio groups with their
// kept objects) back to its start.
static class Framework
{
	const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
	public static readonly List<string> Log = new List<string>();

	static Framework() { Application.logMessageReceived += (text, trace, type) => Log.Add(text); }

	// setup changes the fresh settings before the audio groups are made from them.
	public static void Reset(Action<OBTAVELSettings> setup = null)
	{
		Host.Reset();
		Log.Clear();
		typeof(OBTAVELSettings).GetField("instance", Static).SetValue(null, null);
		typeof(SceneLoaderBase).GetProperty("transition_handler").SetValue(null, null);
		typeof(SceneLoaderBase).GetField("offers_list", Static).SetValue(null, null);
		((IList)typeof(SceneLoaderBase).GetField("loaddable_list", Static).GetValue(null)).Clear();
		// Background loads a reset cut short must not hold later switches.
		((IList)typeof(LoadableObject).GetField("running", Static).GetValue(null)).Clear();
		foreach (string field in new[] { "manifest_state", "loader", "instance" })
			typeof(MainManifest).GetField(field, Static).SetValue(null, null);
		typeof(BundlesManager).GetProperty("prepareNowIndex").SetValue(null, 0);
		setup?.Invoke(OBTAVELSettings.settings);
		AudioStreamContainer[] groups = OBTAVELSettings.settings.audio_groups
			.Select((group, i) => new AudioStreamContainer(group, AudioGroupSettings.GetDefaultNameGroup(i))).ToArray();
		typeof(AudioControllerBase).GetField("groups", Static).SetValue(null, groups);
	}

	// Booted, with the sound bundles of the folder given (null for no bundles); setup runs before the boot.
	public static void Start(string bundles = null, Action<OBTAVELSettings> setup = null)
	{
		Reset(settings =>
		{
			foreach (ManagedBundle bundle in BundlesManager.Init().bundles)
				bundle.path.prefix = bundles;
			settings.asset_bundle_storage_enabled = bundles != null;
			setup?.Invoke(settings);
		});
		Host.Boot();
	}

	public static AudioClip Clip(string name, float seconds)
	{
		return AudioClip.Create(name, (int)Math.Round(seconds * 44100), 1, 44100, false);
	}

	// Sounds for every language, as the non-language bundle adds them.
	public static void AddSounds(params AudioClip[] clips)
	{
		foreach (AudioClip clip in clips)
			LocalizationManager.storage.AddSound(clip, LocalizationManager.storage.nonlanguage_sounds);
	}

	public static AudioSource[] Sources(StreamGroup group)
	{
		return GameObject.Find("[" + group + "] AudioSources").GetComponents<AudioSource>();
	}
}
