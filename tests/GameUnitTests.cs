using System.Collections.Generic;
using System.Linq;
using OBTAVEL;
using Spine.Unity;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Game jobs that need no whole scene: audio cues, operator sequences, the tutorial finger,
// mission panel prices and colours, mission images, TempPool.
[Collection("engine")]
public class GameUnitTests
{
	class Runner : MonoBehaviour { }

	// A new run without sound bundles.
	public GameUnitTests() { Framework.Start(); }

	static void Sounds(float seconds, params string[] names)
	{
		Framework.AddSounds(names.Select(name => Framework.Clip(name, seconds)).ToArray());
	}

	static bool Playing(string name) { return AudioController.IsSoundPlaying(name); }

	static T Make<T>(string name = null) where T : Component { return new GameObject(name ?? typeof(T).Name).AddComponent<T>(); }

	static OperatorsPhrasesSequence Sequence(params OperatorsPhrase[] phrases) { return new OperatorsPhrasesSequence(phrases.ToList()); }

	// --- Game audio cues ---

	[Fact]
	public void AudioCue_EmotionIsOneOfItsRandomList()
	{
		string[] happy = { "ep-hp-27", "ep-hp-28", "ep-hp-29" };
		Sounds(1, happy);
		Make<Game.AudioHandler>();

		Game.AudioHandler.PlayHappyEmotion();

		Assert.Single(happy, Playing);
		Assert.True(AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlayingAny());
	}

	[Fact]
	public void AudioCue_Rules()
	{
		Sounds(1, "hp-34", "hp-35", "person_descents_ladder", "fire_person_rescued1", "fire_person_rescued2", "fire_person_rescued3",
			"kmv-1", "kmv-2", "kmv-3", "kmv-4", "kmv-11", "police_siren_long");
		Make<Game.AudioHandler>();

		// The turn tip is said for its side, and skipped while another voice line plays.
		Game.AudioHandler.PlayTutorialTurnTip(TutorialController.TurnDirection.Left);
		Game.AudioHandler.PlayTutorialTurnTip(TutorialController.TurnDirection.Right);
		Assert.True(Playing("hp-35"));
		Assert.False(Playing("hp-34"));
		Host.Run(1.2f);
		Game.AudioHandler.PlayTutorialTurnTip(TutorialController.TurnDirection.Right);
		Assert.True(Playing("hp-34"));

		// A rescue plays the ladder sound with one random rescue voice.
		Game.AudioHandler.PlayPersonDescentsLadderSound();
		Assert.True(Playing("person_descents_ladder"));
		Assert.Single(new[] { "fire_person_rescued1", "fire_person_rescued2", "fire_person_rescued3" }, Playing);

		// The passenger's district follows the opening phrase.
		Host.Run(1.2f);
		Game.AudioHandler.PlayTaxiDestinationPhrase(CityDistricts.Beach, true);
		Assert.Single(new[] { "kmv-1", "kmv-2", "kmv-3", "kmv-4" }, Playing);
		Assert.False(Playing("kmv-11"));
		Host.Run(1.1f);
		Assert.True(Playing("kmv-11"));

		// Stopping the siren stops the long one too.
		Game.AudioHandler.PlayPoliceSiren();
		Game.AudioHandler.StopPoliceSiren();
		Assert.False(Playing("police_siren_long"));
	}

	// --- Operator phrase sequences ---

	[Fact]
	public void OperatorSequence_SaysPhrasesInOrderWithTheirPauses()
	{
		Sounds(1, "a", "b");
		var sequence = Sequence(new OperatorsPhrase("a", 0.5f), new OperatorsPhrase("b"));
		bool ended = false;

		Make<Runner>().StartCoroutine(sequence.PlaySequence(() => ended = true));

		Assert.True(Playing("a"));
		Host.Run(1.2f);
		Assert.False(Playing("a") || Playing("b"));
		Host.Run(0.5f);
		Assert.True(Playing("b"));
		Assert.False(ended);
		Host.Run(1f);
		Assert.True(ended);
		Assert.True(sequence.IsWholeSequencePlayed());
	}

	[Fact]
	public void OperatorSequence_Rules()
	{
		Sounds(1, "a", "b");
		var runner = Make<Runner>();
		var sequence = Sequence(new OperatorsPhrase("a"));
		var music = AudioController.GetGroup(StreamGroup.MUSIC);
		music.SetVolume(0.8f);
		int starts = 0, ends = 0;

		// Music is lowered while the sequence plays and set back after it; the phrase callbacks run.
		runner.StartCoroutine(sequence.PlaySequence(null, () => starts++, () => ends++, true, 0.5f));
		Assert.Equal(0.4f, music.Volume, 3);
		Assert.Equal((1, 0), (starts, ends));
		Host.Run(1.2f);
		Assert.Equal(0.8f, music.Volume, 3);
		Assert.Equal((1, 1), (starts, ends));

		// A replay starts over; stopped early it leaves the music lowered.
		runner.StartCoroutine(sequence.PlaySequence(null, null, null, true, 0.5f));
		Assert.False(sequence.IsWholeSequencePlayed());
		runner.StopAllCoroutines();
		Host.Run(1.2f);
		Assert.Equal(0.4f, music.Volume, 3);

		// The random phrase is one of the sequence's.
		var two = Sequence(new OperatorsPhrase("a"), new OperatorsPhrase("b"));
		Assert.Contains(two.GetRandomizedPhrase(), two.Phrases);
	}

	// --- Tutorial finger ---

	SkeletonAnimation finger;

	TutorialManager Tutorial()
	{
		TutorialController.FirstStart = null;
		TutorialController.StartNewCycle = null;
		var data = ScriptableObject.CreateInstance<SkeletonDataAsset>().AddSkin("default").AddAnimation("Tap", 1f).AddAnimation("Swipe_Left", 1f);
		var go = new GameObject("finger");
		go.AddComponent<Renderer>();
		finger = go.AddComponent<SkeletonAnimation>();
		finger.skeletonDataAsset = data;
		var manager = Make<TutorialManager>();
		Host.SetField(manager, "m_Finger", finger);
		return manager;
	}

	static TutorialItem[] TapThenSwipe()
	{
		return new[]
		{
			new TutorialItem(FingerAnimations.Tap, new Vector3(1, 2, 0)),
			new TutorialItem(FingerAnimations.Swipe_Left, Vector3.zero, new[] { new Vector3(6, 0, 0) }, false, 0.5f),
		};
	}

	string FingerAnimation() { var entry = finger.state.GetCurrent(0); return entry == null ? null : entry.animation.name; }

	[Fact]
	public void TutorialFinger_PlaysStepsAndRepeatsAfterTheDelay()
	{
		var manager = Tutorial();
		int cycles = 0;
		TutorialController.StartNewCycle = () => cycles++;

		manager.Play(TapThenSwipe(), 1f);
		Assert.Equal(new Vector3(1, 2, 0), finger.transform.position);
		Assert.Equal("Tap", FingerAnimation());

		Host.Run(1.1f);
		Assert.Equal("Swipe_Left", FingerAnimation());
		Assert.True(finger.transform.position.x > 0);

		Host.Run(0.6f);
		Assert.False(finger.gameObject.activeSelf);

		Host.Run(1f);
		Assert.True(finger.gameObject.activeSelf);
		Assert.Equal("Tap", FingerAnimation());
		Assert.Equal(new Vector3(1, 2, 0), finger.transform.position);
		Assert.Equal(1, cycles);
	}

	[Fact]
	public void TutorialFinger_Rules()
	{
		var manager = Tutorial();

		// Stop hides the finger and clears its animation for good.
		manager.Play(TapThenSwipe(), 1f);
		manager.Stop();
		Host.Run(3f);
		Assert.False(finger.gameObject.activeSelf);
		Assert.NotEqual("Tap", FingerAnimation());

		// Stop(true) lets the running cycle end, then stops.
		manager.Play(TapThenSwipe(), 1f);
		manager.Stop(true);
		Assert.True(finger.gameObject.activeSelf);
		Host.Run(1.1f);
		Assert.Equal("Swipe_Left", FingerAnimation());
		Host.Run(2f);
		Assert.False(finger.gameObject.activeSelf);

		// With a target the paths are skipped and the finger follows the target.
		var target = new GameObject("target").transform;
		target.position = new Vector3(10, 0, 0);
		manager.Play(TapThenSwipe(), 0f, true, target, 3f);
		Host.Run(0.5f);
		Assert.InRange(finger.transform.position.x, 2f, 3f);
		// Its steps then advance on their animations' ends.
		Host.Run(2f);
		Assert.Equal("Tap", FingerAnimation());

		// A new Play drops the previous run's path.
		manager.Play(TapThenSwipe(), 1f);
		Host.Run(1.2f);
		manager.Play(TapThenSwipe(), 1f);
		Host.Run(0.5f);
		Assert.Equal("Tap", FingerAnimation());

		// Played again, each step advances once.
		manager.Play(new[] { new TutorialItem(FingerAnimations.Tap, Vector3.zero), new TutorialItem(FingerAnimations.Tap, Vector3.one) }, 1f);
		Host.Run(1.1f);
		Assert.True(finger.gameObject.activeSelf);

		// Kept shown in a long delay, a looping step waits it out once, and Stop cancels it.
		manager.Play(new[] { new TutorialItem(FingerAnimations.Tap, Vector3.zero) }, 2.5f, false);
		Host.Run(3.2f);
		manager.Stop();
		Host.Run(3f);
		Assert.False(finger.gameObject.activeSelf);

		// A null item plays nothing.
		manager.Stop();
		manager.Play(new TutorialItem[] { null }, 0f);
		Assert.False(finger.gameObject.activeSelf);
	}

	// --- Mission panels: prices and colours ---

	Sprite green = new Sprite(), red = new Sprite(), available = new Sprite(), greenButton = new Sprite(), redButton = new Sprite();

	CarPanel Panel(Mission mission, int coins)
	{
		PlayerPrefs.SetInt("Coins", coins);
		Make<CoinsManager>();
		var panel = Make<CarPanel>();
		panel.missionType = mission;
		panel.panelBackImage = Make<Image>();
		panel.startNowButtonImage = Make<Image>();
		panel.missionAvailableTimerText = Make<Text>();
		panel.priceText = Make<Text>();
		panel.activeImage = new GameObject("active");
		panel.disabledShadowImage = new GameObject("shadow");
		panel.disabledImage = new GameObject("disabled");
		panel.greenPanel = green;
		panel.redPanel = red;
		panel.availablePanel = available;
		panel.greenCoinsButtonSprite = greenButton;
		panel.redCoinsButtonSprite = redButton;
		return panel;
	}

	[Fact]
	public void MissionPanel_ShowsPriceColouredByCoins()
	{
		var panel = Panel(Mission.Police, 150);

		panel.SetPrice(200);
		panel.UpdateUI();

		Assert.Equal("200", panel.priceText.text);
		Assert.Same(red, panel.panelBackImage.sprite);
		Assert.Same(redButton, panel.startNowButtonImage.sprite);
		PlayerPrefs.SetInt("Coins", 250);
		panel.UpdateUI();
		Assert.Same(green, panel.panelBackImage.sprite);
		Assert.Same(greenButton, panel.startNowButtonImage.sprite);
	}

	[Fact]
	public void MissionPanel_Rules()
	{
		Sounds(1, "hp-37");
		var panel = Panel(Mission.Taxi, 200);
		panel.SetPrice(200);
		int clicks = 0;
		panel.OnClicked += () => clicks++;

		// Not available and never completed: disabled, and a press does nothing.
		panel.UpdateUI();
		Assert.True(panel.disabledImage.activeSelf);
		Assert.False(panel.startNowButtonImage.gameObject.activeSelf);
		panel.OnPressed();
		Assert.Equal(0, clicks);

		// Completed: the start-now button shows; coins equal to the price are enough.
		GameSettings.IsTaxiMissionCompleted = true;
		panel.UpdateUI();
		Assert.False(panel.disabledImage.activeSelf);
		Assert.True(panel.startNowButtonImage.gameObject.activeSelf);
		Assert.Same(green, panel.panelBackImage.sprite);

		// Available and completed: the active look.
		Host.SetField(panel, "isMissionAvailable", true);
		panel.UpdateUI();
		Assert.Same(available, panel.panelBackImage.sprite);
		Assert.True(panel.activeImage.activeSelf);
		Assert.False(panel.startNowButtonImage.gameObject.activeSelf);

		// Available, not completed: green, the timer cleared and the mission's tip said.
		GameSettings.IsTaxiMissionCompleted = false;
		panel.missionAvailableTimerText.text = "0:42";
		panel.UpdateUI();
		Assert.Same(green, panel.panelBackImage.sprite);
		Assert.False(panel.activeImage.activeSelf);
		Assert.Equal("", panel.missionAvailableTimerText.text);
		Assert.True(Playing("hp-37"));
	}

	// --- Mission images ---

	[Fact]
	public void MissionImages_GivesEachMissionsSprite()
	{
		var set = new MissionsImagesSet();
		Sprite taxi = new Sprite(), police = new Sprite(), fire = new Sprite();
		Host.SetField(set, "_taxiMission", taxi);
		Host.SetField(set, "_policeMission", police);
		Host.SetField(set, "_firerescueMission", fire);

		Assert.Same(taxi, set.GetMissionImage(Mission.Taxi));
		Assert.Same(police, set.GetMissionImage(Mission.Police));
		Assert.Same(fire, set.GetMissionImage(Mission.FireFight));
	}

	[Fact]
	public void MissionImages_Rules()
	{
		var set = new MissionsImagesSet();

		// Missions without a slot give no image.
		Assert.Null(set.GetMissionImage(Mission.None));
		Assert.Null(set.GetMissionImage(Mission.HighwayPrepare));
		Assert.Null(set.GetMissionImage(Mission.Tutorial));
	}

	// --- TempPool ---

	[Fact]
	public void TempPool_ActivatesItsSpinesAtOnePlace()
	{
		var spines = new List<TempSpine> { Make<TempSpine>(), Make<TempSpine>() };
		Assert.All(spines, s => Assert.False(s.gameObject.activeSelf));
		var pool = Make<TempPool>();
		Host.SetField(pool, "_spines", spines);
		Host.Frame();

		TempPool.Instance.ActivateObjectsInPool(new Vector3(1, 2, 3));

		Assert.Same(pool, TempPool.Instance);
		Assert.All(spines, s =>
		{
			Assert.True(s.gameObject.activeSelf);
			Assert.Equal(new Vector3(1, 2, 3), s.transform.position);
			Assert.Equal(90f, s.transform.eulerAngles.y, 3);
		});
	}

	[Fact]
	public void TempPool_Rules()
	{
		Host.RegisterScene("Other", () => { });
		var spine = Make<TempSpine>();
		var pool = Make<TempPool>();
		Host.SetField(pool, "_spines", new List<TempSpine> { spine });

		// The instance is set only in Start.
		Assert.True(TempPool.Instance == null);
		Host.Frame();

		// Pool and spines outlive a scene load.
		SceneManager.LoadScene("Other");
		Host.Run(0.2f);
		Assert.False(pool == null);
		Assert.False(spine == null);
		TempPool.Instance.ActivateObjectsInPool(Vector3.one);
		Assert.True(spine.gameObject.activeSelf);
	}
}
