/*
 * Tests the audio controller, its per-group streams and playing-sound handles, the timeline audio
 * assets, vibration and the click components against the stubbed engine. Each test starts from
 * Framework.Start, registers short named clips with Framework.AddSounds and moves game time with
 * Host.Run. It then checks group state, the pooled AudioSources from Framework.Sources and the
 * lines in Framework.Log. Run lengths are chosen just before and just after a sound's end, so most
 * checks bracket the moment it stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using OBTAVEL;
using OBTAVEL.Audio;
using OBTAVEL.Playables;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

[Collection("engine")]
public class AudioTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each one starts with a freshly started
	/// framework; the solo test restarts it with changed settings.
	/// </summary>
	public AudioTests() { Framework.Start(); }

	[Fact]
	public void PlaySoundPlaysTheNamedSoundInItsGroupForItsLength()
	{
		// PlaySound returns the clip's 1 s length, and the requested 0.5 volume reaches the FX
		// group's first pooled source.
		Framework.AddSounds(Framework.Clip("horn", 1f));
		Assert.Equal(1f, AudioController.PlaySound("horn", StreamGroup.FX, 0.5f, false), 3);
		AudioController.Play(Framework.Clip("boom", 2f)).Group(StreamGroup.CUTSCENES).Start();
		Assert.True(AudioController.GetGroup(StreamGroup.FX).IsSoundPlaying("horn"));
		Assert.False(AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlayingAny());
		Assert.Equal(0.5f, Framework.Sources(StreamGroup.FX)[0].volume, 3);
		// 0.9 s is before the 1 s clip ends and 1.1 s after it; the 2 s clip in CUTSCENES still
		// plays at 1.1 s.
		Host.Run(0.9f);
		Assert.True(AudioController.IsSoundPlaying("horn"));
		Host.Run(0.2f);
		Assert.False(AudioController.IsSoundPlaying("horn"));
		Assert.True(AudioController.GetGroup(StreamGroup.CUTSCENES).IsSoundPlaying("boom"));
	}

	[Fact]
	public void QueueSkipsMissingNamesCountsPausesAndCompletesOnce()
	{
		Framework.AddSounds(Framework.Clip("a", 1f), Framework.Clip("b", 0.5f));
		int completed = 0;
		// Items starting with '||' are pauses: '||0.5' waits half a second, the missing 'nope' and
		// unreadable '||x' are skipped, and the trailing '||2' neither adds to the length nor
		// delays completion.
		PlayingSound queue = AudioController.Play(new[] { "a", "||0.5", "nope", "||x", "b", "||2" }).OnComplete(() => completed++).Start();
		Assert.True(queue.IsSequence());
		Assert.Equal(2f, queue.Length(), 3); // 1 + 0.5 + 0.5: no frame has run yet
		// a plays from 0 to 1 s, the pause runs to 1.5 s and b plays to 2 s, so the checks at 0.9,
		// 1.2, 1.7 and 2.3 s each fall in a different part.
		Host.Run(0.9f);
		Assert.True(AudioController.IsSoundPlaying("a"));
		Host.Run(0.3f);
		Assert.False(AudioController.IsSoundPlaying("b")); // the pause before it
		Host.Run(0.5f);
		Assert.False(AudioController.IsSoundPlaying("a"));
		Assert.True(AudioController.IsSoundPlaying("b"));
		Assert.Equal(0, completed);
		Host.Run(0.6f);
		Assert.Equal(1, completed);
		Assert.False(queue.IsPlaying());
		var culture = CultureInfo.CurrentCulture;
		try
		{
			// Under a culture that writes decimals with a comma, '||0.5' must still read as half a
			// second to keep the length near 1 + 0.5 + 0.5 s.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			Assert.InRange(AudioController.Play(new[] { "a", "||0.5", "b" }).Start().Length(), 2f, 2.2f);
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void NothingToPlayCompletesAtOnceAndLogsAnError()
	{
		int completed = 0;
		// Five requests with nothing playable: four handles complete at once without playing,
		// PlaySound returns 0, and three lines with the AudioController prefix are logged in all.
		Assert.False(AudioController.Play((AudioClip)null).OnComplete(() => completed++).Start().IsPlaying());
		Assert.False(AudioController.Play(new AudioClip[0]).OnComplete(() => completed++).Start().IsPlaying());
		Assert.False(AudioController.Play(new[] { "||1", "nope" }).OnComplete(() => completed++).Start().IsPlaying());
		Assert.False(AudioController.Play(new AudioClip[] { null }).OnComplete(() => completed++).Start().IsPlaying());
		Assert.Equal(0f, AudioController.PlaySound("nope", StreamGroup.FX, 1, false));
		Assert.Equal(4, completed);
		Assert.Equal(3, Framework.Log.Count(l => l.StartsWith("AudioController: ")));
	}

	[Fact]
	public void GroupVolumeAndMuteAreSavedAndReachThePlayingStreams()
	{
		Framework.AddSounds(Framework.Clip("horn", 5f), Framework.Clip("song", 5f));
		AudioController.PlaySound("horn", StreamGroup.FX, 0.5f, true);
		AudioStream music;
		AudioController.PlaySound("song", out music, StreamGroup.MUSIC, 1f, true);
		AudioSource fx = Framework.Sources(StreamGroup.FX)[0], song = Framework.Sources(StreamGroup.MUSIC)[0];

		// Group volume multiplies the sound's own volume: FX 0.5 × 0.4 = 0.2, MUSIC 1 × 0.5 = 0.5.
		AudioControllerBase.SetSoundsVolume(0.4f, true);
		AudioController.SetStreamsVolume(StreamGroup.MUSIC, 0.5f);
		Assert.Equal(0.2f, fx.volume, 3);
		Assert.Equal(0.5f, song.volume, 3);
		AudioControllerBase.MuteAllStreams(true, true);
		Assert.True(fx.mute && song.mute);
		music.mute = true; // muted by itself, it stays muted when its group unmutes
		AudioControllerBase.MuteAllStreams(false);
		Assert.False(fx.mute);
		Assert.True(song.mute);

		string prefs = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
		// Preferences are written on the next frame, not when they are set.
		Assert.False(File.Exists(prefs));
		Host.Frame();
		Assert.True(File.Exists(prefs));
		// New containers read the saved state. FX volume 0.4 and the mute-all were saved, but the
		// unmute and MUSIC's volume were not, so FX reads muted at 0.4 and MUSIC reads 1.
		var fxNextRun = new AudioStreamContainer(new AudioGroupSettings(), "FX");
		Assert.Equal(0.4f, fxNextRun.Volume, 3);
		Assert.True(fxNextRun.IsMuted());
		Assert.Equal(1f, new AudioStreamContainer(new AudioGroupSettings(), "MUSIC").Volume);
	}

	[Fact]
	public void SoloGroupStopsItsOtherSoundsWhileOtherGroupsLayerThem()
	{
		// VOICE is made a solo group, where starting a sound stops the group's other sounds.
		Framework.Start(setup: s => s.audio_groups[(int)StreamGroup.VOICE].isSoloGroup = true);
		Framework.AddSounds(Framework.Clip("a", 2f), Framework.Clip("b", 2f));
		int stopped = 0;
		AudioController.Play("a").Group(StreamGroup.VOICE).OnComplete(() => stopped++).Start();
		AudioController.Play("b").Group(StreamGroup.VOICE).Start();
		// Starting b stopped a, and stopping ran a's completion callback once.
		Assert.Equal(1, stopped);
		Assert.False(AudioController.IsSoundPlaying("a"));
		// Without a group these go to FX, which is not solo, so both play on separate sources.
		AudioController.Play("a").Start();
		AudioController.Play("b").Start();
		Assert.Equal(2, Framework.Sources(StreamGroup.FX).Count(s => s.isPlaying));
	}

	[Fact]
	public void DuplicatesOffSkipsASoundTheGroupAlreadyPlays()
	{
		AudioClip song = Framework.Clip("song", 3f);
		// PlayMusic returns the length on the first call and 0 when the same clip already plays in
		// MUSIC.
		Assert.Equal(3f, AudioControllerBase.PlayMusic(song), 3);
		Assert.Equal(0f, AudioControllerBase.PlayMusic(song));
		int completed = 0;
		// With duplicates off the handle never plays and completes at once.
		PlayingSound second = AudioController.Play(song).Group(StreamGroup.MUSIC).AllowDuplicate(false).OnComplete(() => completed++).Start();
		Assert.False(second.IsPlaying());
		Assert.Equal(1, completed);
		Assert.Single(Framework.Sources(StreamGroup.MUSIC), s => s.isPlaying);
		// The default allows duplicates, so a second MUSIC source plays the same clip.
		AudioController.Play(song).Group(StreamGroup.MUSIC).Start();
		Assert.Equal(2, Framework.Sources(StreamGroup.MUSIC).Count(s => s.isPlaying));
	}

	[Fact]
	public void StopSoundByNameIgnoresCaseAndReleaseCanKeepMusic()
	{
		Framework.AddSounds(Framework.Clip("Horn", 5f), Framework.Clip("song", 5f), Framework.Clip("wind", 5f));
		AudioController.PlaySound("Horn", StreamGroup.FX, 1, false);
		AudioController.PlaySound("Horn", StreamGroup.VOICE, 1, false);
		AudioController.PlaySound("song", StreamGroup.MUSIC, 1, true);
		AudioController.PlaySound("wind", StreamGroup.AMBIENT, 1, true);
		// An empty name stops nothing; names match ignoring case, so 'HORN' stops the FX and VOICE
		// copies.
		Assert.Equal(0, AudioControllerBase.StopSound(""));
		Assert.Equal(2, AudioControllerBase.StopSound("HORN"));
		AudioController.PlaySound("Horn", StreamGroup.FX, 1, false);
		// Release(true) stops the FX sound but leaves MUSIC and AMBIENT playing; Release of one
		// group stops only that group, and Release() stops the rest.
		AudioControllerBase.Release(true);
		Assert.False(AudioController.IsSoundPlaying("Horn"));
		Assert.True(AudioController.IsSoundPlaying("song") && AudioController.IsSoundPlaying("wind"));
		AudioController.Release(StreamGroup.MUSIC);
		Assert.False(AudioController.IsSoundPlaying("song"));
		AudioControllerBase.Release();
		Assert.False(AudioController.IsSoundPlaying("wind"));
	}

	[Fact]
	public void GamePauseHoldsTheSoundsThatDoNotIgnoreIt()
	{
		Framework.AddSounds(Framework.Clip("a", 1f), Framework.Clip("click", 0.5f));
		PlayingSound a = AudioController.Play("a").Start();
		PauseManager.SetPause(true);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(AudioControllerBase.IsPaused());
		// IgnorePause lets this sound play and end during the pause, while a holds its place.
		PlayingSound click = AudioController.Play("click").IgnorePause(true).Start();
		Host.Run(2f);
		Assert.True(a.IsPlaying());
		Assert.False(click.IsPlaying());
		PauseManager.SetPause(false);
		Host.Run(0.3f);
		a.Pause(true); // a sound paused by itself waits too
		Host.Run(2f);
		Assert.True(a.IsPaused());
		a.Pause(false);
		// a had played 0.3 s before its own pause; 0.8 s more takes it to 1.1 s, past its 1 s
		// length.
		Host.Run(0.8f);
		Assert.False(a.IsPlaying());
	}

	[Fact]
	public void FadeStopLowersTheVolumeThenStopsUnlessTheSoundEndsFirst()
	{
		Framework.AddSounds(Framework.Clip("song", 5f), Framework.Clip("beep", 0.5f));
		PlayingSound song = AudioController.Play("song").Loop(true).Start();
		AudioSource source = Framework.Sources(StreamGroup.FX)[0];
		// Fading over 1 s: at 0.5 s the volume is about half and the sound still plays; by 1.1 s
		// it has stopped.
		song.Stop(1f);
		Host.Run(0.5f);
		Assert.InRange(source.volume, 0.4f, 0.6f);
		Assert.True(song.IsPlaying());
		Host.Run(0.6f);
		Assert.False(song.IsPlaying());

		PlayingSound beep = AudioController.Play("beep").Start();
		// The beep has 0.5 s left, less than the 2 s fade, so its volume stays at 1 and it ends at
		// its own length.
		beep.Stop(2f);
		Host.Run(0.3f);
		Assert.Equal(1f, source.volume);
		Host.Run(0.3f);
		Assert.False(beep.IsPlaying());
	}

	[Fact]
	public void APlayingSoundHandleGoesInertWhenItsSoundEnds()
	{
		Framework.AddSounds(Framework.Clip("a", 1f), Framework.Clip("b", 3f));
		PlayingSound a = AudioController.Play("a").Start();
		// Pitch 2 plays twice as fast: the 1 s clip has 0.5 s left; after 0.2 s, 0.4 s of clip is
		// played and the remaining 0.6 s takes 0.3 s.
		a.Pitch(2f);
		Assert.Equal(0.5f, a.TimeLeft(), 3);
		Host.Run(0.2f);
		Assert.InRange(a.TimeLeft(), 0.25f, 0.35f);
		Host.Run(0.4f);
		// After the end the handle reports nothing: no time left, no clip, and a completion
		// callback added later runs at once.
		Assert.False(a.IsPlaying());
		Assert.Equal(0f, a.TimeLeft());
		Assert.Null(a.Clip());
		bool called = false;
		a.OnComplete(() => called = true);
		Assert.True(called);

		PlayingSound b = AudioController.Play("b").Start(); // on the same pooled stream
		// Calls through the stale handle a don't reach b on the reused stream; they are logged as
		// already completed.
		a.Stop();
		a.Volume(0.1f);
		Assert.True(b.IsPlaying());
		Assert.Equal(1f, Framework.Sources(StreamGroup.FX).Single().volume);
		Assert.Contains(Framework.Log, l => l.Contains("already completed"));
		AudioController.Play("b").Start();
		Assert.Equal(1f, AudioController.GetGroup(StreamGroup.FX).GetPlayingNames()["b"], 3);
		int chained = 0;
		// b ends at 3 s and a, started from its callback, ends at 4 s, inside the 4.2 s run.
		b.OnComplete(() => AudioController.Play("a").OnComplete(() => chained++).Start()); // takes b's stream
		Host.Run(4.2f);
		Assert.Equal(1, chained);
	}

	[Fact]
	public void WaitsLastUntilTheSoundEndsAndPhrasesDriveTheTalking()
	{
		Framework.AddSounds(Framework.Clip("a", 1f), Framework.Clip("hp", 0.5f));
		bool done = false;
		// Wait yields until the 1 s sound ends, so done turns true between 0.9 and 1.1 s.
		CoroutineHandler.Start(Then(AudioController.Play("a").Wait(), () => done = true));
		Host.Run(0.9f);
		Assert.False(done);
		Host.Run(0.2f);
		Assert.True(done);

		var talking = new List<bool>();
		// The phrase callback hears true when the voice starts and false when it ends.
		Assert.NotNull(AudioController.Play("hp").StartPhrase(talking.Add));
		Assert.True(AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlaying("hp"));
		Host.Run(0.6f);
		Assert.Equal(new[] { true, false }, talking);
		AudioController.GetGroup(StreamGroup.VOICE).Mute(true);
		// With VOICE muted, StartPhrase returns null and never calls back.
		Assert.Null(AudioController.Play("hp").StartPhrase(talking.Add));
		Assert.Equal(2, talking.Count);
		float length = AudioController.Play("a"); // a handler read as a number starts it
		Assert.Equal(1f + Time.deltaTime, length, 3); // a frame of margin
		Assert.True(AudioController.IsSoundPlaying("a"));
	}

	static IEnumerator Then(IEnumerator wait, Action then)
	{
		yield return wait;
		then();
	}

	[Fact]
	public void TimelineAudioPlaysWhileTheTimelinePlaysItsClip()
	{
		Framework.AddSounds(Framework.Clip("hp", 1f));
		var track = ScriptableObject.CreateInstance<AudioPlayTrack>();
		track.group = (int)StreamGroup.VOICE;
		TimelineClip clip = track.CreateClip<AudioPlayName>();
		var asset = (AudioPlayName)clip.asset;
		asset.clipName = "hp";
		clip.clipIn = 0.25;
		// OnEnable names the track after its group and the clip after its sound.
		track.OnEnable();
		Assert.Equal("Play VOICE", track.name);
		Assert.Equal("Res: hp", clip.displayName);

		PlayableGraph graph = PlayableGraph.Create();
		graph.SetTimeUpdateMode(DirectorUpdateMode.UnscaledGameTime);
		Playable playable = asset.CreatePlayable(graph, null);
		// The playable lasts the full 1 s clip length.
		Assert.Equal(1.0, asset.duration, 3);
		AudioPlayBehaviour behaviour = ((ScriptPlayable<AudioPlayBehaviour>)playable).GetBehaviour();
		// An Evaluate frame does not start the sound; only a Playback frame does.
		behaviour.OnBehaviourPlay(playable, new FrameData(FrameData.EvaluationType.Evaluate));
		Assert.False(AudioController.IsSoundPlaying("hp"));
		behaviour.OnBehaviourPlay(playable, new FrameData(FrameData.EvaluationType.Playback));
		AudioSource source = Framework.Sources(StreamGroup.VOICE)[0];
		Assert.True(source.ignoreListenerPause);
		// Playback starts at clipIn, 0.25 s into the clip, on a source that ignores listener
		// pause.
		Assert.Equal(0.25f, source.time, 3);
		// The frame's weight, 0.5, becomes the source volume.
		behaviour.PrepareFrame(playable, new FrameData(FrameData.EvaluationType.Playback, 0.5f));
		Assert.Equal(0.5f, source.volume, 3);
		Host.Run(1.5f); // the timeline, not the clip's end, stops it
		Assert.True(AudioController.IsSoundPlaying("hp"));
		behaviour.OnBehaviourPause(playable, new FrameData(FrameData.EvaluationType.Playback));
		Assert.False(AudioController.IsSoundPlaying("hp"));
		// A clip asset with no clip gives a null playable.
		Assert.True(ScriptableObject.CreateInstance<AudioPlayClip>().CreatePlayable(graph, null).IsNull());
	}

	[Fact]
	public void StretchedTimelineVoiceKeepsTheStandardLengthWithinFifteenPercent()
	{
		var asset = ScriptableObject.CreateInstance<AudioPlayName>();
		asset.clipName = "hp";
		asset.allow_stretching = true;
		var sounds = LocalizationManager.storage.language_sounds;
		// English is the standard language: its 2 s sound sets standard_duration.
		LocalizationManager.storage.AddSound(Framework.Clip("hp", 2f), sounds);
		asset.CreatePlayable(PlayableGraph.Create(), null);
		Assert.Equal(2.0, asset.standard_duration, 3);

		Languages.SetLanguage(Languages.Language.Russian);
		LocalizationManager.storage.AddSound(Framework.Clip("hp", 2.2f), sounds);
		asset.CreatePlayable(PlayableGraph.Create(), null);
		// A 2.2 s voice is sped up by 2.2 / 2 = 1.1 to fit the standard 2 s.
		Assert.Equal(1.1f, asset.audio.stream.Pitch(), 3);
		Assert.Equal(2.0, asset.duration, 3);
		LocalizationManager.storage.AddSound(Framework.Clip("hp", 3f), sounds);
		asset.CreatePlayable(PlayableGraph.Create(), null);
		// A 3 s voice would need pitch 1.5, but the pitch stops at 1.15, so the clip lasts 3 /
		// 1.15 ≈ 2.61 s.
		Assert.Equal(1.15f, asset.audio.stream.Pitch(), 3);
		Assert.Equal(3 / 1.15, asset.duration, 2);
		Languages.SetLanguage(Languages.Language.English); // the standard one, at pitch 1.15
		asset.CreatePlayable(PlayableGraph.Create(), null);
		Assert.Equal(asset.standard_duration, asset.duration, 3);
	}

	[Fact]
	public void VibrationCallsTheDeviceOnlyWhileEnabledOnAndroid()
	{
		var changes = new List<bool>();
		Vibration.OnVibroEnabled += changes.Add;
		try
		{
			// Enabled on Android, each call goes through AndroidJavaClass and is logged.
			Vibration.SetEnabled(true);
			Vibration.Vibrate(50);
			Vibration.VibratePattern(new long[] { 0, 10 });
			Assert.Contains("AndroidJavaClass com.psvplugins.nativevibration.Vibration.Vibrate(50)", Framework.Log);
			Assert.Contains(Framework.Log, l => l.EndsWith("VibratePattern([0, 10])"));
			// Disabling with save stores 0 under vibroEnabled; calls made while disabled log
			// nothing.
			Vibration.SetEnabled(false, true);
			Assert.Equal(0, PlayerPrefs.GetInt("vibroEnabled", 1));
			Framework.Log.Clear();
			Vibration.Vibrate(50);
			Vibration.Cancel();
			// On another platform nothing reaches AndroidJavaClass, even when enabled.
			Host.Platform = RuntimePlatform.IPhonePlayer;
			Vibration.SetEnabled(true);
			Vibration.Vibrate(50);
			Assert.DoesNotContain(Framework.Log, l => l.StartsWith("AndroidJavaClass"));
			// OnVibroEnabled fired for each SetEnabled call so far: on, off, on.
			Assert.Equal(new[] { true, false, true }, changes);

			// A new run (the game's assembly loaded afresh) reads the saved choice: still off.
			Vibration.SetEnabled(false, true);
			Host.Platform = RuntimePlatform.Android;
			// A collectible AssemblyLoadContext loads a second copy of the assembly, whose static
			// state starts from the saved preferences.
			Type NewRunVibration() => new AssemblyLoadContext("new run", true).LoadFromAssemblyPath(typeof(Vibration).Assembly.Location).GetType(typeof(Vibration).FullName);
			NewRunVibration().GetMethod("Vibrate").Invoke(null, new object[] { 50L });
			Assert.DoesNotContain(Framework.Log, l => l.StartsWith("AndroidJavaClass"));
			// A new run whose save says on reports it before any vibrate call.
			Vibration.SetEnabled(true, true);
			Assert.True((bool)NewRunVibration().GetMethod("IsEnabled").Invoke(null, null));
		}
		finally
		{
			Vibration.OnVibroEnabled -= changes.Add;
			Host.Platform = RuntimePlatform.Android;
		}
	}

	[Fact]
	public void ClickSoundPlaysThroughPauseAndVibratesAndClickHandlersHearClicks()
	{
		Vibration.SetEnabled(true);
		Framework.AddSounds(Framework.Clip("click", 0.3f));
		var button = new GameObject("button");
		var sound = button.AddComponent<ButtonClickSound>();
		PauseManager.SetPause(true);
		// The click sound plays though the game is paused, and the click vibrates with 20.
		Host.Click(button);
		Assert.True(AudioController.IsSoundPlaying("click"));
		Assert.Contains(Framework.Log, l => l.EndsWith("Vibration.Vibrate(20)"));
		Host.Run(0.5f);
		Assert.False(AudioController.IsSoundPlaying("click"));

		sound.enabled = false;
		int clicks = 0;
		// OnClick returns the handler, so the two callbacks chain: one click adds 1 + 10 = 11.
		var handler = button.AddComponent<PointerClickHandler>().OnClick(e => clicks++).OnClick(e => clicks += 10);
		Host.Click(button);
		Assert.False(AudioController.IsSoundPlaying("click"));
		Assert.Equal(11, clicks);
		// A disabled handler ignores clicks.
		handler.enabled = false;
		Host.Click(button);
		Assert.Equal(11, clicks);

		// A button whose onClick hides its own object still sounds.
		var hiding = new GameObject("hiding").AddComponent<UnityEngine.UI.Button>();
		hiding.onClick.AddListener(() => hiding.gameObject.SetActive(false));
		hiding.gameObject.AddComponent<ButtonClickSound>();
		// The click sound still plays after the button's own onClick deactivated its object.
		Host.Click(hiding.gameObject);
		Assert.True(AudioController.IsSoundPlaying("click"));
	}
}
