/*
 * Plays the Game scene as a player would and checks what it shows and saves. Each test begins with
 * GameScene.Start: either a fresh save, or seed 1 with a save holding coins and completed
 * missions, which reopens the scene to read it. The test then taps objects by name, holds a touch
 * at the screen centre, and advances frames with Host.Run or Until. It checks panels, sprites,
 * Time.timeScale, saved values and lines in the shared Framework log. A second Start inside a test
 * resets everything, so each block within a test is its own run.
 */
using System.Collections.Generic;
using System.Linq;
using OBTAVEL;
using OBTAVEL.IAP;
using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameScene;

// The game scene as the player meets it: mission offers and the start panel, the purchase panel,
// the mission complete panel, pause, the HUD, and what the car picks up on the roads.
[Collection("engine")]
public class GameFlowTests
{
	/// <summary>
	/// Log lines the game writes. Offers marks the offers panel coming up, and tests wait on it to
	/// know a transition has finished. Ad and Rating tell which of the two closing steps ran.
	/// </summary>
	const string Offers = "show missions indicators panel: True", Ad = "ManagerGoogle.ShowInterstitial: no ad shown", Rating = "RateMeModule.ShowDialogue(True)";

	/// <summary>
	/// These properties read the instance on each call, so after a reload they give the new scene's
	/// objects; a reference kept from before compares as false once its object is destroyed.
	/// </summary>
	static MissionsController Missions { get { return MissionsController.instance; } }
	static UIManager Ui { get { return UIManager.instance; } }
	static CarController Car { get { return CarController.instance; } }
	static int Coins { get { return CoinsManager.instance.Coins; } }

	/// <summary>
	/// An offer counts as live when its countdown text object is active, even while that text is
	/// empty.
	/// </summary>
	static bool Offered(CarPanel panel) { return panel.missionAvailableTimerText.gameObject.activeSelf; }
	/// <summary>
	/// Children in sibling order, so this shows how the panel sorted the missions.
	/// </summary>
	static string[] Order() { return Ui.missionsButtonsPanel.Cast<Transform>().Select(t => t.name).ToArray(); }
	static string[] Prices(params CarPanel[] panels) { return panels.Select(p => p.priceText.text).ToArray(); }
	/// <summary>
	/// The saved count of finished missions; the rating test sets it directly to reach the counts
	/// it needs.
	/// </summary>
	static int Successes { get { return BufferManager.GetVar<int>("SuccessfulMissionsCount"); } }

	// --- Mission offers ---

	[Fact]
	public void Offers_AFreshSaveOffersPoliceFreeWithTaxiAndFireFightPricedBehind()
	{
		Start();

		Assert.True(Shown("MissionsIndicatorsPanel"));
		Assert.Contains(Offers, Log);
		var m = Missions;
		Assert.Equal(new[] { "PolicePanel", "TaxiPanel", "FireFightPanel" }, Order());
		// Prices go by place in the order, not by mission: first 0, second 200, third 400.
		Assert.Equal(new[] { "0", "200", "400" }, Prices(m.policePanel, m.taxiPanel, m.fireFightPanel));
		Assert.True(Offered(m.policePanel));
		Assert.Equal("GreenPanel", m.policePanel.panelBackImage.sprite.name);
		Assert.False(m.policePanel.disabledImage.activeSelf);
		Assert.True(AudioController.IsSoundPlaying("hp-39"));
		Assert.False(Offered(m.taxiPanel));
		Assert.True(m.taxiPanel.disabledImage.activeSelf);
		Assert.True(m.fireFightPanel.disabledImage.activeSelf);
	}

	[Fact]
	public void Offers_CompletedMissionsGoLast_PanelsColouredByCoins()
	{
		// Police done: taxi is offered first, police can be replayed last at 400, red while the
		// coins fall short and green once they cover the price.
		Start(1, 200, Mission.Police);
		var m = Missions;
		Assert.Equal(new[] { "TaxiPanel", "FireFightPanel", "PolicePanel" }, Order());
		// Police moved to last place, so its price rose from 0 to 400.
		Assert.Equal(new[] { "0", "200", "400" }, Prices(m.taxiPanel, m.fireFightPanel, m.policePanel));
		Assert.True(Offered(m.taxiPanel));
		Assert.True(m.policePanel.startNowButtonImage.gameObject.activeSelf);
		Assert.Equal("RedPanel", m.policePanel.panelBackImage.sprite.name);
		Assert.Equal("RedCoinsButtonSprite", m.policePanel.startNowButtonImage.sprite.name);
		Assert.Equal("GreenPanel", m.fireFightPanel.panelBackImage.sprite.name);
		// 200 + 200 = 400, exactly the price. The panel turns green without being reopened, so a
		// change in coins alone updates the panels.
		CoinsManager.instance.AddSomeCoins(200);
		Assert.Equal("GreenPanel", m.policePanel.panelBackImage.sprite.name);
		Assert.Equal("GreenCoinsButtonSprite", m.policePanel.startNowButtonImage.sprite.name);

		// Police and taxi done: fire-fight first.
		Start(1, 0, Mission.Police, Mission.Taxi);
		Assert.Equal(new[] { "FireFightPanel", "PolicePanel", "TaxiPanel" }, Order());
		Assert.True(Offered(Missions.fireFightPanel));

		// All done for the first time: saved as such, and the round starts with police, shown as
		// a replay (the active look).
		Start(1, 0, Mission.Police, Mission.Taxi, Mission.FireFight);
		m = Missions;
		// Finishing the third mission also stores the all-completed flag.
		Assert.True(GameSettings.AllMissionsCompleted);
		Assert.Equal(new[] { "PolicePanel", "TaxiPanel", "FireFightPanel" }, Order());
		Assert.True(Offered(m.policePanel));
		Assert.Equal("AvailablePanel", m.policePanel.panelBackImage.sprite.name);
		Assert.True(m.policePanel.activeImage.activeSelf);
	}

	[Fact]
	public void Offers_ReminderAfter21s_UnfoldsTheHeldButtonsAndFoldsThemAgain()
	{
		Start();
		Transform taxi = Missions.taxiPanel.transform;
		Host.Run(15);
		// The touch comes at about 15 s and folds the panels that are not on offer.
		Touch();
		Until(() => taxi.localScale == Vector3.zero, 1);

		// No reminder before 21 s; then the buttons unfold while the offer is highlighted (2 s),
		// and fold again since the touch is still held.
		Host.Run(5);
		Assert.Equal(Vector3.zero, taxi.localScale);
		Until(() => taxi.localScale == Vector3.one, 3);
		// timeSinceLevelLoad counts from the scene load, so the 21 s is measured from the start of
		// the scene, not from the touch. The range leaves room for frame steps and the fold wait
		// of up to 1 s.
		float unfolded = Time.timeSinceLevelLoad;
		Assert.InRange(unfolded, 21, 23.5f);
		Until(() => taxi.localScale == Vector3.zero, 3);
		Assert.InRange(Time.timeSinceLevelLoad - unfolded, 1.9f, 2.6f);
	}

	[Fact]
	public void Offers_AfterAllAreCompleted_RotateEveryMinuteWithACountdown()
	{
		Start(1, 0, Mission.Police, Mission.Taxi, Mission.FireFight);
		var m = Missions;
		Host.Run(10);
		// A countdown from one minute, 10 s in. Either value is accepted because the frame steps
		// can land on either side of a whole second.
		Assert.Matches("^0:(49|50)$", m.policePanel.missionAvailableTimerText.text);

		Until(() => Offered(m.taxiPanel), 55);
		Assert.InRange(Time.timeSinceLevelLoad, 59.5f, 61.5f);
		Assert.False(Offered(m.policePanel));
		Assert.True(m.policePanel.startNowButtonImage.gameObject.activeSelf);
		// The offer that just ended goes to the back and takes the 400 price, as a completed
		// mission does.
		Assert.Equal(new[] { "TaxiPanel", "FireFightPanel", "PolicePanel" }, Order());
		Assert.Equal(new[] { "0", "200", "400" }, Prices(m.taxiPanel, m.fireFightPanel, m.policePanel));
	}

	// --- The start panel and the purchase panel ---

	[Fact]
	public void StartPanel_TapTheOfferThenStart_StartsTheMission()
	{
		Start();
		Tap("PolicePanel");

		Assert.True(Shown("StartMissionPanel") && Shown("StartButton"));
		Assert.False(Shown("StartByCoinsButton") || Shown("MissionsIndicatorsPanel"));
		Assert.Equal("PoliceMissionSprite", Ui.startMissionImage.sprite.name);
		// Opening the start panel pauses the game and turns touch input off until the panel
		// closes.
		Assert.Equal(0, Time.timeScale);
		Assert.False(TouchController.Active);

		Tap("StartButton");
		Assert.False(Shown("StartMissionPanel"));
		Assert.Equal(Mission.Police, MissionsController.CurrentMission);
		Assert.Equal(1, Time.timeScale);
		Assert.Contains("Analytics MissionState: PoliceMissionStarted", Log);
	}

	[Fact]
	public void StartPanel_Rules_IgnoredPanel_Cancel_ReplayForItsPrice()
	{
		// Taxi is done and the balance is 400. Police is offered first, fire-fight second, taxi
		// last at 400.
		Start(1, 400, Mission.Taxi);

		// A mission neither offered nor completed ignores the tap.
		Tap("FireFightPanel");
		Assert.False(Shown("StartMissionPanel"));

		// Closing the panel goes back to the offers with the game running.
		Tap("PolicePanel", "CloseStartMissionButton");
		Assert.False(Shown("StartMissionPanel"));
		Assert.True(Shown("MissionsIndicatorsPanel") && TouchController.Active && Offered(Missions.policePanel));
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(Mission.None, MissionsController.CurrentMission);

		// A completed mission is replayed for its price; coins equal to it are enough.
		Tap("TaxiPanel");
		Assert.True(Shown("StartByCoinsButton"));
		Assert.False(Shown("StartButton"));
		Assert.Equal("400", Ui.startByCoinsPriceText.text);
		Assert.Equal("TaxiMissionSprite", Ui.startMissionImage.sprite.name);
		Tap("StartByCoinsButton");
		// 400 − 400 = 0, and the HUD text is updated in the same step.
		Assert.Equal(0, Coins);
		Assert.Equal("0", Text("CoinsText"));
		Assert.Equal(Mission.Taxi, MissionsController.CurrentMission);
	}

	[Fact]
	public void PurchasePanel_OpensWhenCoinsFallShort_OnlyABillingPurchaseAddsCoins()
	{
		// 100 coins is less than the 400 that taxi costs in last place, so its start button opens
		// the purchase panel instead.
		Start(1, 100, Mission.Taxi);
		Tap("TaxiPanel", "StartByCoinsButton");
		Assert.True(Shown("PurchasePanel"));
		Assert.Equal(0, Time.timeScale);
		Assert.Equal(100, Coins);
		Assert.Equal(Mission.None, MissionsController.CurrentMission);

		// Closing it goes back to the offers; the store button only shows an ad.
		Tap("ClosePurchaseButton");
		Assert.False(Shown("PurchasePanel"));
		Assert.True(Shown("MissionsIndicatorsPanel") && TouchController.Active);
		Assert.Equal(1, Time.timeScale);
		// The panel is reopened, then its store button is tapped. This closes it and logs the ad
		// line, with no coins added.
		Tap("TaxiPanel", "StartByCoinsButton", "PurchaseCoinsButton");
		Assert.False(Shown("PurchasePanel"));
		Assert.Contains(Ad, Log);
		Assert.Equal(100, Coins);

		// A purchase of coins credits them and closes the panel; other products add none.
		Tap("TaxiPanel", "StartByCoinsButton");
		// 100 + 500 = 600. The purchase callback also closes the panel, resumes time and recolours
		// the taxi panel, because 600 ≥ 400.
		BillingManagerBase.SimulatePurchase(new ProductProperties(Products.SKU_COINS.ToString(), 500));
		Assert.Equal(600, Coins);
		Assert.Equal("600", Text("CoinsText"));
		Assert.False(Shown("PurchasePanel"));
		Assert.Equal(1, Time.timeScale);
		Assert.Equal("GreenPanel", Missions.taxiPanel.panelBackImage.sprite.name);
		BillingManagerBase.SimulatePurchase(new ProductProperties(Products.SKU_ADMOB.ToString(), 1));
		Assert.Equal(600, Coins);

		Tap("TaxiPanel", "StartByCoinsButton");
		// 600 − 400 = 200.
		Assert.Equal(200, Coins);
		Assert.Equal(Mission.Taxi, MissionsController.CurrentMission);
	}

	// --- The mission complete panel ---

	[Fact]
	public void MissionComplete_RatingDialogueInsteadOfTheTransitionOnThe3rdAnd6thClose()
	{
		Start();
		// Shows the panel directly, clears the log after it settles, continues, then waits for the
		// offers to come back. It checks the new count and that exactly one of rating or ad ran.
		void Close(int count, bool rated)
		{
			Ui.ShowMissionCompletePanel(Mission.Police);
			Host.Run(1);
			Log.Clear();
			Tap("ContinueButton");
			Until(() => Log.Contains(Offers), 6);
			Assert.Equal(count, Successes);
			Assert.Equal(rated, Log.Contains(Rating));
			Assert.Equal(!rated, Log.Contains(Ad));
		}
		BufferManager.SetVar("SuccessfulMissionsCount", 2);
		// From 2, the close makes 3, and the rating shows. The next close makes 4 and shows the
		// ad; after setting 5, the closes make 6 (rating) and 7 (ad).
		Close(3, true);
		Close(4, false);
		BufferManager.SetVar("SuccessfulMissionsCount", 5);
		Close(6, true);
		Close(7, false);
	}

	// --- Pause, resume, reload, menu ---

	[Fact]
	public void Pause_HoldsTheCarUntilResumed()
	{
		Start();
		Tap("PauseButton");
		Assert.True(Shown("PausePanel"));
		Assert.Equal(0, Time.timeScale);
		Touch();
		Host.Run(1);
		// The touch is taken, but the time scale is 0, so the car's speed factor stays at 0.
		Assert.Equal(0, Car.movingCoef);

		Tap("ResumeButton");
		Assert.False(Shown("PausePanel"));
		Host.Run(1);
		Assert.True(Car.movingCoef > 0.5f);
		// Shortly after the start the interstitial is not yet due, so resuming shows no ad.
		Assert.DoesNotContain(Ad, Log);
	}

	[Fact]
	public void Pause_ResumeOnceTheAdIsDue_GoesThroughATransition()
	{
		Start();
		// At 30 s of play the ad is due. The resume then keeps the pause panel up with touch off
		// until the transition ends.
		Host.Run(30);
		Tap("PauseButton", "ResumeButton");
		Assert.True(Shown("PausePanel"));
		Assert.False(TouchController.Active);
		Until(() => !Shown("PausePanel"), 5);
		Assert.Contains(Ad, Log);
		Assert.True(TouchController.Active);

		// The ad was just shown, so the next resume is at once.
		Tap("PauseButton", "ResumeButton");
		Assert.False(Shown("PausePanel"));
	}

	[Fact]
	public void Pause_ReloadStartsTheSceneAgainWithTheSave_MenuLeavesForTheMainMenu()
	{
		Start(1, 50);
		var before = Missions;
		Tap("PauseButton", "ReloadButton");
		Host.Run(0.5f);
		// The old controller was destroyed by the reload and a new one was made.
		Assert.False(before);
		Assert.True(Missions);
		Assert.Equal("Game", GameScene.Active);
		Assert.False(Shown("PausePanel"));
		Assert.True(Shown("MissionsIndicatorsPanel") && TouchController.Active);
		Assert.Equal("50", Text("CoinsText"));
		// The old scene let go of the purchase callbacks: a purchase counts once.
		BillingManagerBase.SimulatePurchase(new ProductProperties(Products.SKU_COINS.ToString(), 10));
		// 50 + 10 = 60, not 70, so only the new scene's handler credited the purchase.
		Assert.Equal(60, Coins);

		Tap("PauseButton", "MenuButton");
		Example.Scenes.Settle("MainMenu");
		Assert.Equal("MainMenu", GameScene.Active);
		Assert.False(Missions);
		// Leaving from the pause panel still sets the time scale back to 1.
		Assert.Equal(1, Time.timeScale);
	}

	// --- The HUD ---

	[Fact]
	public void Hud_TouchSpeedsTheArrowAndFoldsTheOffers_ReleaseUndoesBoth()
	{
		Start();
		Transform arrow = Ui.speedometerArrow, police = Missions.policePanel.transform, taxi = Missions.taxiPanel.transform, fire = Missions.fireFightPanel.transform;
		// Resting angle of the speedometer arrow. After 2 s held it reads 360 − 118 = 242, the
		// same angle mirrored.
		Assert.Equal(118, arrow.eulerAngles.z, 1);

		Touch();
		Host.Run(2);
		Assert.Equal(360 - 118, arrow.eulerAngles.z, 1);
		Assert.Equal(Vector3.zero, taxi.localScale);
		Assert.Equal(Vector3.zero, fire.localScale);
		// Only the panel on offer, police, stays unfolded.
		Assert.Equal(Vector3.one, police.localScale);

		Host.PointerUp();
		Host.Run(2);
		Assert.Equal(118, arrow.eulerAngles.z, 1);
		Assert.Equal(Vector3.one, taxi.localScale);
		Assert.Equal(Vector3.one, fire.localScale);
	}

	[Fact]
	public void Hud_TaxiRide_TimerCountsDownToThePickup_DropOffFadesToTheCompletePanel_ContinueLeadsToTheNextOffer()
	{
		Start(1, 0, Mission.Police);
		// Police is done, so taxi is first and free, and it starts with the plain start button.
		Tap("TaxiPanel", "StartButton");
		var timer = GameObject.Find("TimerPanel");
		Assert.Equal("1:00", Text("TimerText"));
		Assert.Equal("TaxiMissionTimerSprite", timer.GetComponent<Image>().sprite.name);
		Assert.Equal(new Vector3(-187, -390), timer.transform.localPosition);
		Assert.True(Ui.arrow1Object.gameObject.activeSelf && Ui.glass1Object.gameObject.activeSelf);
		Assert.False(Ui.arrow2Object.gameObject.activeSelf || Ui.arrow3Object.gameObject.activeSelf);
		Assert.Equal("TaxiSpeedometerBackSprite", Ui.speedometerBackImage.sprite.name);

		Touch();
		Host.Run(2.5f);
		// With about 57.5 s left, the timer reads 0:58.
		Assert.Equal("0:58", Text("TimerText"));
		// The state change marks the passenger picked up; the timer panel then hides within 1.5 s.
		Until(() => MissionsController.CurrentState == MissionsController.State.TaxiMovingToFinishCity, 30);
		Until(() => !timer.activeSelf, 1.5f);

		Until(() => Shown("Fader"), 40);
		var fader = GameObject.Find("Fader").GetComponent<Image>();
		// The fade starts below full alpha; the complete panel appears only once the fader is
		// nearly opaque, and the fader then clears to 0 and turns off.
		Assert.True(fader.color.a < 1);
		Assert.False(Shown("MissionCompletePanel"));
		Until(() => Shown("MissionCompletePanel"), 1);
		Assert.True(fader.color.a > 0.9f);
		Until(() => !fader.gameObject.activeSelf, 1);
		Assert.Equal(0, fader.color.a, 2);
		Host.PointerUp();
		Assert.True(GameSettings.IsTaxiMissionCompleted);

		// Continue: a transition with an interstitial, then the next offer.
		Log.Clear();
		Tap("ContinueButton");
		Assert.False(Shown("MissionCompletePanel"));
		Assert.Equal(1, Successes);
		Host.Run(0.5f);
		// Half a second after Continue a scene load is running, and the finished mission is still
		// current until it ends.
		Assert.True(SceneLoaderBase.IsLoadingLevel());
		Assert.Equal(Mission.Taxi, MissionsController.CurrentMission);
		Until(() => MissionsController.CurrentMission == Mission.None, 6);
		Assert.Contains(Ad, Log);
		// With one success the closing step is the ad, not the rating.
		Assert.DoesNotContain(Rating, Log);
		Assert.True(Shown("MissionsIndicatorsPanel") && Offered(Missions.fireFightPanel));
	}

	[Fact]
	public void Hud_FireFight_WaterPanelFillsAsEachBarrelFliesToIt()
	{
		Start(1, 0, Mission.Police, Mission.Taxi);
		Tap("FireFightPanel", "StartButton");
		Assert.True(Shown("WaterGatheringPanel"));
		Assert.Equal(0, Ui.waterGatheringSlider.value);
		Assert.True(Ui.arrow2Object.gameObject.activeSelf);
		Assert.Equal("FirefightSpeedometerBackSprite", Ui.speedometerBackImage.sprite.name);
		Assert.Equal(20, Live("WaterBarrel").Count);

		Touch();
		Until(() => Ui.waterGatheringSlider.value > 0, 10);
		// One barrel fills 1/15 of the slider, so 15 barrels fill it.
		Assert.Equal(1 / 15f, Ui.waterGatheringSlider.value, 4);
		// A gathered barrel is not replaced: 20 → 19.
		Assert.Equal(19, Live("WaterBarrel").Count);
		Assert.True(AudioController.IsSoundPlaying("PickUpWaterBarrel"));
		var drop = Live("WaterDropUI").Single();
		Until(() => !drop.activeSelf, 1.5f);
		// The flying drop ends where the panel's drop image is.
		Assert.True(Vector3.Distance(Ui.waterDropImage.rectTransform.position, drop.transform.position) < 0.01f);
	}

	// --- Coins, chests, obstacles ---

	[Fact]
	public void Pickups_DrivingOverACoin_CreditsItWhenItsFlightLands()
	{
		Start();
		var coins = Live("Coins");
		Touch();
		Until(() => coins.Any(c => !c.activeSelf), 20);
		var flying = Live("CoinsUI").Single();
		// The pickup alone adds nothing; the coin is credited when its flight lands.
		Assert.Equal(0, Coins);
		Until(() => !flying.activeSelf, 1.5f);
		Assert.Equal(1, Coins);
		Assert.Equal("1", Text("CoinsText"));
		// The flight ends 25 units left of the coin target.
		Assert.True(Vector3.Distance(Ui.PickedCoinsTarget.position + new Vector3(-25, 0, 0), flying.transform.position) < 0.01f);
		// The picked coin's object comes back, so the live count returns to 20.
		Assert.Equal(20, Live("Coins").Count);
	}

	[Fact]
	public void Pickups_ACoinPickedBeforeItsStartGoesAndShowsItsParticle()
	{
		Start();
		var before = Live("Coins");
		CoinsManager.instance.GenerateCoinsInFrontOfCar();
		var coin = Live("Coins").Except(before).First();
		// The coin is picked right after it is made, before its own start has run.
		coin.GetComponent<Coin>().PickUp(true);
		Assert.False(coin.activeSelf);
		Assert.Single(Live("CoinPickUpParticle"));
	}

	[Fact]
	public void Pickups_Rules_Spawn_Chest_Obstacle_RewardCoins()
	{
		Start();
		// At start: 20 coins, 3 chests and 5 obstacles on the roads.
		Assert.Equal(new[] { 20, 3, 5 }, new[] { "Coins", "Chests", "Obstacle" }.Select(pool => Live(pool).Count));

		// Reward coins on the roads ahead: the coins text pulses until the last is picked, and
		// they don't come back.
		var before = Live("Coins");
		CoinsManager.instance.GenerateCoinsInFrontOfCar();
		var reward = Live("Coins").Except(before).ToList();
		// The reward is 10 coins, each on the car's x position.
		Assert.Equal(10, reward.Count);
		Assert.All(reward, c => Assert.Equal(Car.transform.position.x, c.transform.position.x));
		var text = GameObject.Find("CoinsText").transform;
		Host.Run(0.2f);
		// The coins text is pulsing 0.2 s after the reward is placed.
		Assert.NotEqual(Vector3.one, text.localScale);

		var chests = Live("Chests");
		// (A picked coin's object may come back as a new single coin elsewhere.)
		var picked = new HashSet<GameObject>();
		Touch();
		// Collected in a set because a picked object can come back active as a single coin
		// elsewhere, so counting inactive ones on one frame would miss some.
		Until(() => { picked.UnionWith(reward.Where(c => !c.activeSelf)); return picked.Count == 10; }, 15);
		// After the reward is gone the pool is back to its usual 20, so reward coins do not
		// return.
		Assert.Equal(20, Live("Coins").Count);
		Host.PointerUp();
		Host.Run(1.5f);
		for (int i = 0; i < 10; i++, Host.Frame())
			Assert.Equal(Vector3.one, text.localScale);
		Touch();

		// A chest: 20 coins at once, it rides with the car while it opens, then a new one lies
		// elsewhere.
		Chest chest = null;
		int coins = 0;
		// The second clause is never true, since coins never go below 0; it only records the
		// balance on each frame the chest is not yet riding with the car.
		Until(() => (chest = chests.Select(c => c.GetComponent<Chest>()).FirstOrDefault(c => c.transform.parent == Car.transform)) != null || (coins = Coins) < 0, 30);
		// 20 coins from the chest; 21 allows one ordinary coin picked on the same frame.
		Assert.InRange(Coins - coins, 20, 21);
		Until(() => !chest.gameObject.activeSelf, 2);
		// When the chest closes, it goes back to the pool's container; the pool shows 3 live
		// chests again.
		Assert.Same(PoolManager.instance.objectsContainer.transform, chest.transform.parent);
		Assert.Equal(3, Live("Chests").Count);

		// An obstacle: the car slows to a third, the obstacle bursts and is gone 2 s later, for good.
		var obstacles = Live("Obstacle").Select(o => o.GetComponent<Obstacle>()).Where(o => !o.destroyParticle.activeSelf).ToList();
		float speed = 0;
		Obstacle hit = null;
		// Same pattern: the last speed before the hit is recorded, and the clause is never true.
		Until(() => (hit = obstacles.FirstOrDefault(o => o.destroyParticle.activeSelf)) != null || (speed = Car.movingCoef) < 0, 30);
		// A third of the speed, with 0.2–0.4 plus 0.05 for frame timing.
		Assert.InRange(Car.movingCoef, 0.2f * speed, 0.4f * speed + 0.05f);
		Assert.True(AudioController.IsSoundPlaying("car_crash"));
		Host.Run(1.5f);
		Assert.True(hit.gameObject.activeSelf);
		Host.Run(0.6f);
		Assert.False(hit.gameObject.activeSelf);
		// Obstacles are not replaced: the live ones are just the survivors, fewer than the 5 at
		// start.
		Assert.Equal(obstacles.Count(o => o.gameObject.activeSelf), Live("Obstacle").Count);
		Assert.True(Live("Obstacle").Count < 5);
	}
}
