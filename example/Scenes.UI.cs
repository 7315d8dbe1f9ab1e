/*
 * Builds the Game scene's canvas and the whole MainMenu scene with the SceneKit helpers. Objects
 * are made first, then their fields are wired: directly where public, through Host.SetField by
 * field name otherwise. Fill then gives any serialized field still empty a placeholder child named
 * after it, and Wake finally activates the root objects so each Awake sees the finished wiring.
 * BuildCanvas does not wake anything itself: Game in Scenes.cs calls it in the middle of building
 * and passes the panels, operator, cutscene portrait and picked-items parent on through out
 * parameters. MainMenu builds its scene and calls Wake itself.
 */
using System.Collections.Generic;
using OBTAVEL;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneKit;
using Language = Languages.Language;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// The game's canvas: the HUD and every panel UIManager, the mission panels, the coins panel,
		/// the mission complete panel, the purchase panel and the timer use, with their buttons wired.
		/// </summary>
		static UIManager BuildCanvas(CarController car, CoinsManager coins, out CarPanel taxi, out CarPanel police, out CarPanel fire,
			out Operator op, out SkeletonGraphic operatorCutscene, out Transform pickedItems)
		{
			// The canvas is a root object, so it stays asleep until Game calls Wake, and every
			// field set below is in place before UIManager's Awake runs.
			var ui = UI("Canvas", null, typeof(UIManager)).GetComponent<UIManager>();
			var t = ui.transform;
			ui.coinsManager = coins;
			ui.carControllerTransform = car.transform;
			// The panels the pick-ups fly to stand at their spots on the screen-sized canvas (1080 x
			// 1920, origin bottom left): coins top right, water and bags top centre.
			var coinsPanel = Fill(UI("CoinsPanel", t, typeof(CoinsPanel)).GetComponent<CoinsPanel>());
			coinsPanel.transform.position = new Vector3(900, 1820);
			// The same CoinsPanel object goes to both the UI manager and the coins manager, so
			// both refer to one panel.
			Host.SetField(ui, "_coinsPanel", coinsPanel);
			Host.SetField(coins, "coinsPanel", coinsPanel);

			// The mission offers: one panel a mission, pressed to open the start panel.
			ui.missionsIndicatorsPanel = UI("MissionsIndicatorsPanel", t);
			// The cast holds because UI always puts a RectTransform first on the objects it makes.
			ui.missionsButtonsPanel = (RectTransform)UI("MissionsButtonsPanel", ui.missionsIndicatorsPanel.transform, typeof(MissionsButtonsPanel)).transform;
			// Each mission panel is a Button (image and click sound) turned into a CarPanel. The
			// Button is made with no listener because the CarPanel does not exist yet; OnPressed
			// is added once it does. The button's own Image doubles as the panel's back image.
			CarPanel Panel(string name, Mission mission)
			{
				var panel = Button(name, ui.missionsButtonsPanel, null).gameObject.AddComponent<CarPanel>();
				panel.missionType = mission;
				panel.panelBackImage = panel.GetComponent<Image>();
				panel.GetComponent<Button>().onClick.AddListener(panel.OnPressed);
				return Fill(panel);
			}
			// The panels are made in the order police, taxi, fire, and both lists below keep that
			// order.
			police = Panel("PolicePanel", Mission.Police);
			taxi = Panel("TaxiPanel", Mission.Taxi);
			fire = Panel("FireFightPanel", Mission.FireFight);
			// Two separate List instances hold the same three panels, so a change to one list
			// leaves the other as it is.
			Host.SetField(ui, "_missionsPanelsList", new List<CarPanel> { police, taxi, fire });
			Host.SetField(ui, "missionPanels", new List<CarPanel> { police, taxi, fire });

			// Inactive only takes root objects out of Wake's list. This panel is a child of the
			// canvas, so it simply starts hidden when the canvas wakes.
			var start = ui.startMissionPanel = Inactive(UI("StartMissionPanel", t));
			ui.startMissionImage = UI("StartMissionImage", start.transform, typeof(Image)).GetComponent<Image>();
			ui.startButton = Button("StartButton", start.transform, ui.StartMissionButton).gameObject;
			ui.startByCoinsButton = Button("StartByCoinsButton", start.transform, ui.StartMissionByCoinsButton).gameObject;
			ui.startByCoinsPriceText = UI("PriceText", ui.startByCoinsButton.transform, typeof(Text)).GetComponent<Text>();
			Button("CloseStartMissionButton", start.transform, ui.CloseStartMissionPanelButton);

			var purchase = ui.purchasePanel = Inactive(UI("PurchasePanel", t, typeof(PurchasePanel)));
			Button("PurchaseCoinsButton", purchase.transform, ui.PurchaseCoins);
			Button("ClosePurchaseButton", purchase.transform, ui.ClosePurchasePanelButton);

			// The pause button sits on the canvas itself, outside the pause panel. The pause panel
			// is left active, so State reports it as shown until something hides it.
			Button("PauseButton", t, ui.PauseButton);
			var pause = ui.pausePanel = UI("PausePanel", t);
			Button("ResumeButton", pause.transform, ui.ResumeButton);
			Button("ReloadButton", pause.transform, ui.ReloadButton);
			Button("MenuButton", pause.transform, ui.MenuButton);

			// The panel is made inactive before Fill, so the children Fill adds end up under a
			// hidden panel. Its ContinueButton calls the panel's own HidePanel.
			var complete = Fill(Inactive(UI("MissionCompletePanel", t, typeof(MissionCompletePanel))).GetComponent<MissionCompletePanel>());
			Button("ContinueButton", complete.transform, complete.HidePanel);
			Host.SetField(ui, "_missionCompletePanel", complete);

			// UIManager wires the failed window's buttons itself.
			var failed = UI("MissionFailedPanel", t);
			Host.SetField(ui, "missionFailedPanel", failed);
			// The fader and confirm buttons get no listener here.
			Host.SetField(ui, "failedMissionPanelFader", Button("FailedMissionPanelFader", failed.transform, null));
			Host.SetField(ui, "failedMissionImage", UI("FailedMissionImage", failed.transform, typeof(Image)).GetComponent<Image>());
			Host.SetField(ui, "confirmMissionFailedButton", Button("ConfirmMissionFailedButton", failed.transform, null));

			// The timer panel starts hidden, with its Image reused as timerPanelImage and a Text
			// child for the time.
			var timer = Inactive(UI("TimerPanel", t, typeof(Image)));
			Host.SetField(ui, "timerPanel", timer);
			Host.SetField(ui, "timerPanelImage", timer.GetComponent<Image>());
			Host.SetField(ui, "timerText", UI("TimerText", timer.transform, typeof(Text)).GetComponent<Text>());

			var speedometer = UI("Speedometer", t, typeof(Image));
			// Each speedometer part is an Image child of the Speedometer object, whose own Image
			// is the back.
			Image Part(string name) { return UI(name, speedometer.transform, typeof(Image)).GetComponent<Image>(); }
			ui.speedometerBackImage = speedometer.GetComponent<Image>();
			ui.arrow1Object = Part("Arrow1");
			ui.arrow2Object = Part("Arrow2");
			ui.arrow3Object = Part("Arrow3");
			ui.glass1Object = Part("Glass1");
			ui.glass2Object = Part("Glass2");
			ui.glass3Object = Part("Glass3");
			// The needle is Arrow1's rect transform.
			ui.speedometerArrow = ui.arrow1Object.rectTransform;

			var water = ui.waterGatheringPanel = UI("WaterGatheringPanel", t);
			// The water and money-bag panels share the same spot, (540, 1700).
			water.transform.position = new Vector3(540, 1700);
			ui.waterGatheringSlider = UI("WaterGatheringSlider", water.transform, typeof(Slider)).GetComponent<Slider>();
			ui.waterDropImage = UI("WaterDropImage", water.transform, typeof(Image)).GetComponent<Image>();
			// The out-of-water marker starts hidden inside the water panel.
			ui.outOfWaterObject = Inactive(UI("OutOfWater", water.transform, typeof(Image)));
			var bags = ui.moneyBagsGatheringPanel = UI("MoneyBagsGatheringPanel", t);
			bags.transform.position = new Vector3(540, 1700);
			ui.moneyGatheringText = UI("MoneyGatheringText", bags.transform, typeof(Text)).GetComponent<Text>();
			ui.pickedBagsTarget = (RectTransform)UI("PickedBagsTarget", bags.transform).transform;

			// The fader starts inactive and fully transparent: black with alpha 0.
			var fader = Inactive(UI("Fader", t, typeof(Image))).GetComponent<Image>();
			fader.color = new Color(0, 0, 0, 0);
			Host.SetField(ui, "_fader", fader);

			// The operator's portrait, also shown in the police cutscene.
			var skeleton = Skeleton(new[] { "TaxiOperator", "PoliceOperator", "FireRescueOperator" }, ("Idle", 2), ("Talk1", 1), ("Talk2", 1));
			// Both portraits share one skeleton asset: the three operator skins plus the "default"
			// skin that Skeleton always adds, and the Idle, Talk1 and Talk2 animations.
			SkeletonGraphic Portrait(string name)
			{
				var graphic = UI(name, t, typeof(SkeletonGraphic)).GetComponent<SkeletonGraphic>();
				graphic.skeletonDataAsset = skeleton;
				return graphic;
			}
			op = UI("Operator", t, typeof(Operator)).GetComponent<Operator>();
			Host.SetField(op, "operatorGraphic", Portrait("OperatorGraphic"));
			operatorCutscene = Portrait("OperatorCutscene");
			// The cutscene portrait is a child of the canvas, so it is deactivated directly rather
			// than through Inactive.
			operatorCutscene.gameObject.SetActive(false);
			// Game passes this object to BuildPools as the parent of the CoinsUI, WaterDropUI and
			// MoneyBagUI pools.
			pickedItems = UI("PickedItems", t).transform;
			// Fill runs last, so only the UIManager fields still left empty get placeholder
			// children named after the field.
			return Fill(ui);
		}

		/// <summary>
		/// The menu: walking characters, the three speaker persons, the play button (to the game) and
		/// the language panel (the flag button slides the panel of language toggles out).
		/// </summary>
		public static void MainMenu()
		{
			// The camera stands at (0, 5, -20) and is tagged MainCamera.
			Obj("Main Camera", null, new Vector3(0, 5, -20), typeof(Camera), typeof(AudioListener)).tag = "MainCamera";
			var skeleton = Skeleton(new[] { "Man", "Woman", "Son", "Daughter" }, ("walk_1_main", 1), ("walk_2_main", 1), ("walkWithBag", 1), ("Idle", 2));
			var path = Obj("MenuPath", null).transform;
			// Character i walks a row of its own at z = 3i, through points at x = -12, 0 and 12.
			// For i = 2 that is z = 6 with a movingTime of 8, since movingTime is 6 + i.
			for (int i = 0; i < 3; i++)
			{
				var character = Obj("MenuCharacter" + i, null, typeof(MenuCharacter)).GetComponent<MenuCharacter>();
				var body = Obj("Skeleton", character.transform, typeof(SkeletonAnimation), typeof(Renderer), typeof(RandomSkeletonAnimation), typeof(CharacterAnimationDisabler));
				body.GetComponent<SkeletonAnimation>().skeletonDataAsset = skeleton;
				var random = body.GetComponent<RandomSkeletonAnimation>();
				// The random animation leaves out the "default" skin and chooses among the three
				// walk animations.
				Host.SetField(random, "m_IgnoredSkins", new[] { "default" });
				Host.SetField(random, "m_RandomAnimations", new[] { "walk_1_main", "walk_2_main", "walkWithBag" });
				random.autoDestroy = false;
				character.randomSkeletonAnimation = random;
				character.firstPoint = Obj("FirstPoint" + i, path, new Vector3(-12, 0, 3 * i)).transform;
				character.secondPoint = Obj("SecondPoint" + i, path, new Vector3(0, 0, 3 * i)).transform;
				character.thirdPoint = Obj("ThirdPoint" + i, path, new Vector3(12, 0, 3 * i)).transform;
				character.secondFlip = true;
				character.movingTime = 6 + i;
			}

			// The speakers' controller: idle lasts 2 s and moves on to look_left or look_right
			// when NexAnimationDirection is 0 or 1; both looks last 1.5 s and name idle as the
			// state that follows. EmptyState and talk_only_mouth loop, and the random-animation
			// behaviour is attached to idle.
			var speaker = new RuntimeAnimatorController().AddState("idle", 2, false).AddState("look_left", 1.5f, false, "idle").AddState("look_right", 1.5f, false, "idle")
				.AddTransition("idle", "NexAnimationDirection", 0, "look_left").AddTransition("idle", "NexAnimationDirection", 1, "look_right")
				.AddState("EmptyState", 1, true).AddState("talk_only_mouth", 0.5f, true)
				.AddBehaviour("idle", ScriptableObject.CreateInstance<MenuRandomAnimationBehaviour>());
			var persons = new[] { MenuSpeakerPerson.MenuPersonType.TaxiDriver, MenuSpeakerPerson.MenuPersonType.Fireman, MenuSpeakerPerson.MenuPersonType.Policeman };
			for (int i = 0; i < persons.Length; i++)
			{
				// The persons stand at x = -6 + 6i, that is -6, 0 and 6, on z = -5. Each is named
				// after its type and shares the one controller.
				var person = Obj(persons[i].ToString(), null, new Vector3(-6 + 6 * i, 0, -5), typeof(Animator), typeof(MenuSpeakerPerson));
				person.GetComponent<Animator>().runtimeAnimatorController = speaker;
				Host.SetField(person.GetComponent<MenuSpeakerPerson>(), "_personType", persons[i]);
			}

			var canvas = UI("Canvas", null).transform;
			// The play button switches to the Game scene through the framework's SceneLoader.
			Button("PlayButton", canvas, () => SceneLoader.SwitchToScene(OBTAVEL.Scenes.Game));
			var sliding = UI("SlidingPanel", canvas, typeof(OBTAVEL.Linker.SlidingPanel)).GetComponent<OBTAVEL.Linker.SlidingPanel>();
			// The panel slides along (0, -1); its scroller scrolls vertically only.
			sliding.slide_direction = new Vector2(0, -1);
			sliding.scroller = UI("Scroller", sliding.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
			var toggles = UI("LangToggles", sliding.scroller.transform, typeof(ToggleGroup));
			sliding.scroller.content = (RectTransform)toggles.transform;
			sliding.scroller.horizontal = false;
			// The flag button opens the sliding panel, and its Arrow child is the part the panel
			// turns.
			var button = Button("LangButton", canvas, sliding.ShowMenu);
			sliding.Rotator = (RectTransform)UI("Arrow", button.transform, typeof(Image)).transform;
			var langButton = button.gameObject.AddComponent<OBTAVEL.Linker.LangButton>();
			langButton.lang_array = new[] { Sprite("English"), Sprite("Russian") };
			langButton.toggles_parrent = toggles.transform;
			langButton.gameObject.AddComponent<OBTAVEL.Linker.LanguageBundleProgress>().progress = UI("Progress", button.transform, typeof(Image)).GetComponent<Image>();
			for (int i = 0; i < langButton.lang_array.Length; i++)
			{
				var lang = Utils.ToEnum(langButton.lang_array[i].name, Language.None);
				var toggle = UI(lang.ToString(), toggles.transform, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
				// With runs the lambda at once, so it reads the current i; a lambda that ran later
				// would see the loop's last value instead.
				toggle.targetGraphic = With(toggle.GetComponent<Image>(), image => image.sprite = langButton.lang_array[i]);
				toggle.group = toggles.GetComponent<ToggleGroup>();
				toggle.gameObject.AddComponent<OBTAVEL.Linker.LangToggle>().lang = lang;
			}
			// Wakes the roots in the order they were made: camera, MenuPath, the three characters,
			// the three persons, then the canvas.
			Wake();
		}
	}
}
