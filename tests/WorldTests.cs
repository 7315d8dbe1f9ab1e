using System;
using System.Collections.Generic;
using System.Linq;
using OBTAVEL;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameScene;
using Object = UnityEngine.Object;

// City and menu characters, speaker persons, operator speech, audio cues, highway traffic moves,
// the coin particle and the fps counter, mostly through the example's Game and MainMenu scenes.
[Collection("engine")]
public class WorldTests
{
	static bool Playing(string name) { return AudioController.IsSoundPlaying(name); }

	static AudioSource[] Sources(string clip) { return Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip.name == clip).ToArray(); }

	static T Find<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

	static string Animation(Spine.AnimationState state) { var entry = state.GetCurrent(0); return entry == null ? null : entry.animation.name; }

	static void AssertFaces(Transform t, Vector3 target) { Assert.True(Vector3.Distance(t.forward, (target - t.position).normalized) < 0.01f); }

	// --- City characters ---

	static Walk Walker(int x, int y) { return Object.FindObjectsOfType<Walk>().Single(w => w.startRoad.coordinates == new RoadCoordinates(x, y)); }

	[Fact]
	public void CityCharacters_WalkerPacesItsPavement()
	{
		Start("Game");
		Walk walker = Walker(3, 5);
		Vector3 p = walker.transform.position;
		Host.Run(1);
		// East of the avenue, between (3,2) and (3,7), the tiles next to the streets y=1 and y=8.
		Vector3 q = walker.transform.position;
		Assert.InRange(q.x, 27.5f, 28.5f);
		Assert.InRange(q.z, -72f, -12f);
		Assert.Equal(p.x, q.x);
		Assert.Equal(1.5f, Mathf.Abs(q.z - p.z), 3);
	}

	[Fact]
	public void CityCharacters_VisibilityRules()
	{
		Start("Game");
		Walk walker = Walker(3, 5), other = Walker(3, 26);
		var character = walker.GetComponent<CityCharacter>();

		// Hidden with the others: it stops, its animation too.
		CharactersController.instance.DisableCharacters();
		Vector3 p = walker.transform.position;
		Host.Run(1);
		Assert.Equal(p, walker.transform.position);
		Assert.False(character.IsObjectRendered() || character.enabled || character.animationController.enabled);

		// Shown again, it walks on.
		CharactersController.instance.EnableCharacters();
		Host.Run(1);
		Assert.True(character.IsObjectRendered() && character.enabled && character.animationController.enabled);
		Assert.NotEqual(p, walker.transform.position);

		// One that is not rendered stands while the others walk.
		walker.GetComponent<Renderer>().enabled = false;
		Host.Frame();
		p = walker.transform.position;
		Vector3 o = other.transform.position;
		Host.Run(1);
		Assert.Equal(p, walker.transform.position);
		Assert.NotEqual(o, other.transform.position);
	}

	[Fact]
	public void CityCharacters_StanderFacesTheCamera()
	{
		Start("Game");
		Host.Frame();
		AssertFaces(GameObject.Find("Stander").transform, Camera.main.transform.position);
	}

	[Fact]
	public void CityCharacters_LookAtCameraRules()
	{
		Start("Game");
		var go = new GameObject("Newcomer");
		go.SetActive(false);
		go.AddComponent<SkeletonAnimation>();
		go.AddComponent<Renderer>();
		var look = go.AddComponent<LookAtCamera>();
		var character = go.AddComponent<StandingCityCharacter>();
		character.animationController = go.GetComponent<SkeletonAnimation>();
		go.SetActive(true);

		// Without a camera it says so when it wakes.
		Assert.Contains("Camera reference not set to an instance of an object Newcomer", Log);

		// Given one, each update faces it.
		var camera = new GameObject("Camera", typeof(Camera)).GetComponent<Camera>();
		camera.transform.position = new Vector3(10, 5, 10);
		look.SetCameraToLook(camera);
		character.UpdateRenderableObject();
		AssertFaces(go.transform, camera.transform.position);
	}

	// --- Menu characters (MenuCharacter0: from x=-12 through 0 to 12 at z=0, 6 s a leg) ---

	[Fact]
	public void MenuCharacters_WalkTheirPathAtOneSpeed()
	{
		Start("MainMenu");
		Transform c = GameObject.Find("MenuCharacter0").transform;
		// Still on the first leg, from a random place towards the second point.
		float x = c.position.x;
		Assert.InRange(x, -12f, -1f);
		Host.Run(0.5f);
		Assert.Equal(x + 1, c.position.x, 1);
	}

	[Fact]
	public void MenuCharacters_PathRules()
	{
		Start("MainMenu");
		var c = Find<MenuCharacter>("MenuCharacter0");
		Transform t = c.transform;
		var spine = c.animationController;

		// To the third point flipped (secondFlip), back unflipped with a new random look and walk.
		Until(() => t.position.x > 0.01f, 7);
		Assert.True(spine.skeleton.flipX);
		var walk = spine.state.GetCurrent(0);
		Until(() => t.position.x > 11.999f, 7);
		Host.Run(0.2f);
		Assert.True(t.position.x < 12);
		Assert.False(spine.skeleton.flipX);
		Assert.NotSame(walk, spine.state.GetCurrent(0));

		// Stopped it stays, continued it goes on.
		c.StopMoving();
		Vector3 p = t.position;
		Host.Run(1);
		Assert.Equal(p, t.position);
		c.ContinueMoving();
		Host.Frame();
		Assert.True(t.position.x < p.x);

		// Past the second point to the first flipped (not firstFlip), and back unflipped.
		Until(() => t.position.x < -0.01f, 7);
		Assert.True(spine.skeleton.flipX);
		Until(() => t.position.x < -11.999f, 7);
		Host.Run(0.2f);
		Assert.True(t.position.x > -12);
		Assert.False(spine.skeleton.flipX);
	}

	[Fact]
	public void MenuCharacters_FaceTheCameraOnlyWhileSeen()
	{
		Start("MainMenu");
		var c = Find<MenuCharacter>("MenuCharacter0");
		var body = c.transform.GetChild(0).GetComponent<Renderer>();
		Host.Frame();
		AssertFaces(c.transform, Camera.main.transform.position);

		// Unseen, the disabler turns off the character and its skeleton: it walks on unturned.
		body.enabled = false;
		Host.Frame();
		Quaternion turned = c.transform.rotation;
		Vector3 p = c.transform.position;
		Host.Run(1);
		Assert.NotEqual(p, c.transform.position);
		Assert.Equal(turned, c.transform.rotation);
		Assert.False(c.enabled || c.animationController.enabled);

		body.enabled = true;
		Host.Frame();
		Host.Frame();
		Assert.True(c.enabled && c.animationController.enabled);
		AssertFaces(c.transform, Camera.main.transform.position);
	}

	// --- RandomSkeletonAnimation ---

	[Fact]
	public void RandomSkeletonAnimation_MenuCharactersWearARandomSkinAndWalk()
	{
		Start("MainMenu");
		var skins = new HashSet<string>();
		foreach (var random in Object.FindObjectsOfType<RandomSkeletonAnimation>())
		{
			SkeletonAnimation spine = random.GetSkeletonAnimation();
			skins.Add(spine.skeleton.Skin.name);
			Assert.Contains(spine.AnimationName, new[] { "walk_1_main", "walk_2_main", "walkWithBag" });
			Assert.True(spine.enabled);
		}
		Assert.DoesNotContain("default", skins);
		Assert.True(skins.Count > 1);
	}

	static RandomSkeletonAnimation Body(Action<RandomSkeletonAnimation> setup)
	{
		var go = new GameObject("Skeleton");
		go.SetActive(false);
		go.AddComponent<SkeletonAnimation>().skeletonDataAsset = Example.SceneKit.Skeleton(new[] { "Man", "Woman" }, ("walk", 1), ("run", 2));
		var random = go.AddComponent<RandomSkeletonAnimation>();
		Host.SetField(random, "m_IgnoredSkins", new[] { "default" });
		Host.SetField(random, "m_RandomAnimations", new[] { "walk", "run" });
		setup(random);
		go.SetActive(true);
		return random;
	}

	[Fact]
	public void RandomSkeletonAnimation_Rules()
	{
		Framework.Reset();
		// By default it picks once at start, then removes itself.
		SkeletonAnimation once = Body(r => { }).GetSkeletonAnimation();
		Host.Frame();
		Assert.True(once.GetComponent<RandomSkeletonAnimation>() == null);
		Assert.Contains(once.skeleton.Skin.name, new[] { "Man", "Woman" });
		Assert.NotNull(once.AnimationName);

		// It may start anywhere in the animation, and turn the skeleton off.
		SkeletonAnimation still = Body(r => { r.autoDestroy = false; Host.SetField(r, "m_RandomizeStartFrame", true); Host.SetField(r, "_turnOffAnimatorOnAwake", true); }).GetSkeletonAnimation();
		Host.Frame();
		var entry = still.state.GetCurrent(0);
		float time = entry.TrackTime;
		Assert.InRange(time, 0.0001f, entry.Animation.Duration);
		Assert.False(still.enabled);
		Host.Run(0.5f);
		Assert.Equal(time, entry.TrackTime);

		// Without autoStart nothing is picked until asked; RunAndGetName tells the skin, or "" when
		// skins are kept.
		var manual = Body(r => r.autoStart = false);
		Host.Frame();
		Assert.Null(manual.GetSkeletonAnimation().AnimationName);
		string skin = manual.RunAndGetName();
		Assert.Equal(manual.GetSkeletonAnimation().skeleton.Skin.name, skin);
		Assert.NotEqual("default", skin);
		Assert.NotNull(manual.GetSkeletonAnimation().AnimationName);
		// Spare slots past the skins' count are never picked.
		Array.Resize(ref manual.GetSkeletonAnimation().skeleton.data.skins.Items, 8);
		for (int i = 0; i < 20; i++)
		{
			manual.Run();
			Assert.NotNull(manual.GetSkeletonAnimation().skeleton.Skin);
			Assert.NotEqual("", manual.RunAndGetName());
		}
		Host.SetField(manual, "m_RandomizeSkins", false);
		Assert.Equal("", manual.RunAndGetName());
	}

	// --- Menu speaker persons and their random looks ---

	[Fact]
	public void MenuSpeakerPerson_MouthMovesWhileThePhraseIsSaid()
	{
		Start("MainMenu");
		var person = Find<MenuSpeakerPerson>("TaxiDriver");
		var animator = person.GetComponent<Animator>();
		person.InitSpeakerPerson();

		person.StartCoroutine(person.Speak("hp-1"));

		Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("talk_only_mouth"));
		Assert.True(Playing("hp-1") && AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlayingAny());
		Host.Run(1.9f);
		Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("talk_only_mouth"));
		Host.Run(0.2f);
		Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("EmptyState"));
		Assert.False(Playing("hp-1"));
	}

	[Fact]
	public void MenuSpeakerPerson_Rules()
	{
		Start("MainMenu");
		var person = Find<MenuSpeakerPerson>("Policeman");
		var animator = person.GetComponent<Animator>();
		Assert.Equal(MenuSpeakerPerson.MenuPersonType.Policeman, person.PersonType);

		// A random clip of its controller, from the time asked.
		person.InitSpeakerPerson();
		person.PlayRandomAnimation(0.5f);
		var info = animator.GetCurrentAnimatorStateInfo(0);
		Assert.Contains(animator.runtimeAnimatorController.animationClips, clip => info.IsName(clip.name));
		Assert.Equal(0.5f, info.normalizedTime, 3);

		// An unknown phrase closes the mouth at once.
		person.StartCoroutine(person.Speak("no-such-phrase"));
		Host.Frame();
		Assert.True(animator.GetCurrentAnimatorStateInfo(1).IsName("EmptyState"));
	}

	[Fact]
	public void MenuRandomAnimation_EachIdleEndDrawsTheNextLookSide()
	{
		Start("MainMenu");
		var animator = Find<Animator>("Fireman");
		string[] states = { "idle", "look_left", "look_right" };
		int drawn = 0;
		string state = "idle";
		var seen = new HashSet<string>();
		for (int i = 0; i < 25 * 30; i++)
		{
			Host.Frame();
			string now = states.First(s => animator.GetCurrentAnimatorStateInfo(0).IsName(s));
			if (state == "idle" && now != "idle")
			{
				Assert.Equal(drawn == 0 ? "look_left" : "look_right", now);
				drawn = animator.GetInteger("NexAnimationDirection");
				Assert.InRange(drawn, 0, 1);
				seen.Add(now);
			}
			state = now;
		}
		Assert.Equal(2, seen.Count);
	}

	// --- Operator speech ---

	static SkeletonGraphic OperatorGraphic() { return GameObject.Find("Canvas").transform.Find("OperatorGraphic").GetComponent<SkeletonGraphic>(); }

	static OperatorsPhrasesSequence Say(params string[] names) { return new OperatorsPhrasesSequence(names.Select(n => new OperatorsPhrase(n)).ToList()); }

	[Fact]
	public void Operator_TaxiStartIsToldByTheTalkingOperatorThenHurried()
	{
		Start("Game");
		SkeletonGraphic graphic = OperatorGraphic();
		MissionsController.StartNewMission(Mission.Taxi, 0);
		Tap("StartButton");

		// hp-1 (2 s), a pause of 0.1 s, hp-2 (2 s), a pause of 0.2 s: the portrait talks while a
		// phrase is said.
		Assert.True(graphic.gameObject.activeSelf);
		Assert.Equal("TaxiOperator", graphic.Skeleton.Skin.name);
		Assert.StartsWith("Talk", Animation(graphic.AnimationState));
		Assert.True(Playing("hp-1"));
		Host.Run(2.05f);
		Assert.Equal("Idle", Animation(graphic.AnimationState));
		Host.Run(0.15f);
		Assert.True(Playing("hp-2"));
		Assert.StartsWith("Talk", Animation(graphic.AnimationState));
		Host.Run(2.3f);
		Assert.False(graphic.gameObject.activeSelf);

		// Five seconds on, still on the way to the passenger: a hurrying phrase.
		string[] hurry = { "hp-3", "hp-4", "hp-5" };
		Host.Run(4.7f);
		Assert.DoesNotContain(hurry, Playing);
		Until(() => hurry.Any(Playing), 0.5f);
	}

	[Fact]
	public void Operator_SequenceRules()
	{
		Start("Game");
		Operator op = MissionsController.instance._operator;
		SkeletonGraphic graphic = OperatorGraphic();
		var music = AudioController.GetGroup(StreamGroup.MUSIC);
		AudioController.Release(StreamGroup.VOICE);
		int ends = 0;

		// A new sequence replaces the running one, whose end never comes. Not shown, the portrait
		// hides; the music is lowered while it plays.
		op.PlayOperatorsSequenceSpeech(OperatorSkin.Police, Say("hp-6"), () => ends++, false, true, 1);
		Assert.Equal("PoliceOperator", graphic.Skeleton.Skin.name);
		op.PlayOperatorsSequenceSpeech(OperatorSkin.Taxi, Say("hp-7"), () => ends += 10, true, false, 0.5f);
		Assert.False(graphic.gameObject.activeSelf);
		Assert.True(Playing("hp-7"));
		Assert.Equal(0.5f, music.Volume, 3);
		Host.Run(2.1f);
		Assert.Equal(10, ends);
		Assert.Equal(1f, music.Volume, 3);

		// Skin None keeps the last one worn.
		op.PlayOperatorsSequenceSpeech(OperatorSkin.None, Say("hp-8"), () => ends++, false, true, 1);
		Assert.True(graphic.gameObject.activeSelf);
		Assert.Equal("PoliceOperator", graphic.Skeleton.Skin.name);

		// Stopped: hidden, no end; the voice goes on unless it is stopped too.
		op.StopSpeech(false);
		Assert.False(graphic.gameObject.activeSelf);
		Assert.True(Playing("hp-8"));
		op.StopSpeech(true);
		Assert.False(Playing("hp-8"));
		Host.Run(2.1f);
		Assert.Equal(10, ends);
	}

	[Fact]
	public void Operator_RandomSpeechLoopRules()
	{
		Start("Game");
		Operator op = MissionsController.instance._operator;
		AudioController.Release(StreamGroup.VOICE);
		string[] names = { "hp-20", "hp-21" };
		bool going = true;
		int Voices() { return Framework.Sources(StreamGroup.VOICE).Count(s => s.isPlaying); }

		// After the first delay a phrase of the sequence, then every 0.7 s another unless a voice
		// still plays (phrases last 2 s); none once the condition fails.
		op.PlayRandomSpeechInLoop(() => going, Say(names), 0.7f, 0.7f, 1);
		Host.Run(0.9f);
		Assert.Equal(0, Voices());
		Host.Run(0.2f);
		Assert.Contains(names, Playing);
		Host.Run(1.8f);
		Assert.Equal(1, Voices());
		Host.Run(0.5f);
		Assert.Contains(names, Playing);
		going = false;
		Host.Run(2.5f);
		Assert.Equal(0, Voices());

		// StopSpeech ends a loop before it says anything.
		going = true;
		op.PlayRandomSpeechInLoop(() => going, Say(names), 0.7f, 0.7f, 0.5f);
		op.StopSpeech(false);
		Host.Run(1);
		Assert.Equal(0, Voices());

		// A single random phrase, with its end.
		bool said = false;
		op.PlaySingleRandomSpeech(Say("hp-22"), () => said = true);
		Assert.True(Playing("hp-22"));
		Host.Run(2.1f);
		Assert.True(said);
	}

	// --- Game audio cues ---

	[Fact]
	public void AudioCues_DefaultSoundsReplaceTheHighwaysMusicAndAmbience()
	{
		Start("Game");
		Game.AudioHandler.PlayHighwayMusic();
		Game.AudioHandler.PlayHighwayAmbient();
		Assert.True(Playing("Racing 4") && Playing("car_pass"));

		Game.AudioHandler.PlayDeffaultSounds();

		Assert.False(Playing("Racing 4") || Playing("car_pass"));
		Assert.True(Sources("Loop 11 song").Single().loop);
		Assert.True(Sources("street_ambient").Single().loop);
	}

	[Fact]
	public void AudioCues_Rules()
	{
		Start("Game");
		// Mission music replaces the music playing; the highway music's pitch can be set.
		Game.AudioHandler.PlayBackgroundMusic();
		Game.AudioHandler.PlayMissionMusic();
		Assert.True(!Playing("Loop 11 song") && Playing("Loop 22 song"));
		Game.AudioHandler.PlayHighwayMusic();
		Game.AudioHandler.SetMusicPitch(1.3f);
		Assert.Equal(1.3f, Sources("Racing 4").Single().pitch);

		// Coin sounds start over rather than stack; the mission notice plays once at a time.
		var coins = new Dictionary<string, Action> { ["coin_sound"] = Game.AudioHandler.PlayCoinSound, ["coin2"] = Game.AudioHandler.PlayCoinSound2, ["coins_spend"] = Game.AudioHandler.PlayCoinsSpendSound };
		foreach (var coin in coins)
		{
			coin.Value();
			Host.Run(0.2f);
			coin.Value();
			Assert.Equal(0f, Sources(coin.Key).Single().time, 3);
		}
		Game.AudioHandler.OnNewMissionAvailable();
		Game.AudioHandler.OnNewMissionAvailable();
		Assert.Single(Sources("mission_avaliable"));

		// Cries (1.5 s) follow one another until stopped.
		string[] cries = { "crying0", "crying1", "crying2" };
		Game.AudioHandler.StartScreaming();
		Host.Run(4);
		Assert.Single(cries, Playing);
		Game.AudioHandler.StopScreaming();
		Host.Run(1.6f);
		Assert.DoesNotContain(cries, Playing);
	}

	// --- Highway traffic (RepeatableMove) ---

	[Fact]
	public void RepeatableMove_HighwayCarsDriveWhileTrafficIsOn()
	{
		Start("Game");
		Transform car = GameObject.Find("TraficCar1").transform;
		Host.Run(0.5f);
		Assert.Equal(150f, car.position.z);

		HighwayTraficControler.instance.SetTraficEnableState(true, false);
		Host.Run(1);

		Assert.Equal(165f, car.position.z, 2);
	}

	[Fact]
	public void RepeatableMove_LandsOnTheEndThenStartsOver()
	{
		Framework.Reset();
		var move = new GameObject("Car").AddComponent<RepeatableMove>();
		Host.SetField(move, "_startPosition", Vector3.zero);
		Host.SetField(move, "_endPosition", new Vector3(0, 0, 10));
		Host.SetField(move, "_movingSpeed", 45f);
		move.transform.position = new Vector3(0, 0, 8);

		// 1.5 units a frame: no move of its own, then 9.5, then the end and back to the start.
		Host.Frame();
		Assert.Equal(8f, move.transform.position.z);
		move.UpdatePosition();
		Assert.Equal(9.5f, move.transform.position.z, 3);
		move.UpdatePosition();
		Assert.Equal(Vector3.zero, move.transform.position);
	}

	// --- Coin pick-up particle (TurnOffParticle) ---

	[Fact]
	public void TurnOffParticle_CoinParticleHidesAfterItsDuration()
	{
		Start("Game");
		GameObject particle = PoolManager.GetPoolByName("CoinPickUpParticle").GetPooledObject(Vector3.zero);
		Host.Run(0.45f);
		Assert.True(particle.activeSelf);
		Host.Run(0.1f);
		Assert.False(particle.activeSelf);
	}

	[Fact]
	public void TurnOffParticle_EachShowingLastsTheDurationReadWhenItWoke()
	{
		Start("Game");
		GameObject particle = PoolManager.GetPoolByName("CoinPickUpParticle").GetPooledObject(Vector3.zero);
		var main = particle.GetComponent<ParticleSystem>().main;
		main.duration = 3;
		Host.Run(1);
		particle.SetActive(true);
		Host.Run(0.45f);
		Assert.True(particle.activeSelf);
		Host.Run(0.1f);
		Assert.False(particle.activeSelf);
	}

	// --- FpsCounter ---

	static Text FpsText()
	{
		Framework.Reset();
		var go = new GameObject("FpsCounter");
		go.SetActive(false);
		var counter = go.AddComponent<FpsCounter>();
		counter.fpsText = new GameObject("FpsText", typeof(RectTransform)).AddComponent<Text>();
		go.SetActive(true);
		return counter.fpsText;
	}

	[Fact]
	public void FpsCounter_ShowsFramesASecond()
	{
		Text text = FpsText();
		for (int i = 0; i < 60; i++)
			Host.Frame(1 / 60f);
		Assert.StartsWith("fps: ", text.text);
		Assert.InRange(int.Parse(text.text.Substring(5)), 56, 64);
	}

	[Fact]
	public void FpsCounter_CountsTheFramesOfEachQuarterSecond()
	{
		Text text = FpsText();
		// Nothing shown on the first frame: it sets the first mark.
		Host.Frame(0.1f);
		Assert.Equal("", text.text);
		// Frames longer than a quarter second count one each.
		for (int i = 0; i < 4; i++)
			Host.Frame(0.5f);
		Assert.Equal("fps: 4", text.text);
	}
}
