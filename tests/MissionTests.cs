/*
 * Plays the example's Game scene through the GameScene helpers and asserts on the game's static
 * singletons, its UI objects found by name and the framework log. Each test begins with a Start
 * overload, which resets the framework and loads the scene afresh, so nothing carries over between
 * tests. The seed fixes Unity's random numbers, and with them the mission kind and the route that
 * each test's checks depend on. A finger held by Touch keeps the car driving until PointerUp, and
 * Until steps frames until a state is reached, failing if it takes longer than the seconds given.
 */
using System.Linq;
using OBTAVEL;
using OBTAVEL.Audio;
using UnityEngine;
using Xunit;
using static GameScene;
using State = MissionsController.State;
using PoliceMissionType = MissionsController.PoliceMissionType;

// The missions played in the example's Game scene as a player plays them: the offer panel and
// StartButton, the finger held down (the car drives along the route), swipes, waits. Seeds pick
// the mission kinds: taxi pick-ups and drop-offs, police kinds, the burning house.
[Collection("engine")]
public class MissionTests
{
	/// <summary>
	/// Read through properties rather than cached, because each Start loads new scene objects and a
	/// stored reference would still point at the previous run's destroyed ones.
	/// </summary>
	static MissionsController Missions { get { return MissionsController.instance; } }
	static CarController Car { get { return CarController.instance; } }
	static NavigationController Navigation { get { return NavigationController.instance; } }

	/// <summary>
	/// Looks a road up by its grid coordinates through the navigation controller's indexer.
	/// </summary>
	static Road RoadAt(int x, int y) { return Navigation[new RoadCoordinates(x, y)]; }

	/// <summary>
	/// Matches a road by its world position using Unity's Vector3 ==, which is near-equality. First
	/// throws when no road matches, so a pointer that is not over a road's centre fails the test at
	/// this point.
	/// </summary>
	static Road RoadAt(Vector3 position) { return Object.FindObjectsOfType<Road>().First(road => road.transform.position == position); }

	static bool BarrierAnimatorsIn(string state)
	{
		// All is true for an empty animator list, so with no barriers the check passes.
		return Missions.railRoadBarriersAnimators.All(animator => animator.GetCurrentAnimatorStateInfo(0).IsName(state));
	}

	// --- Taxi ---

	[Fact]
	public void Taxi_CityPassengerIsDrivenToADistantRoad()
	{
		// The save marks Police completed with 0 coins, and seed 6 gives a taxi pick-up in the
		// city.
		Start(6, 0, Mission.Police);
		Tap("TaxiPanel", "StartButton");

		Assert.Equal(Mission.Taxi, MissionsController.CurrentMission);
		Assert.Equal(State.TaxiMovingToStartCity, MissionsController.CurrentState);
		Assert.Contains("Analytics MissionState: TaxiMissionStarted", Log);
		Assert.True(Shown("TimerPanel"));
		// The countdown shows minutes:seconds of maxTimeToReachCharacterCity: 60 s reads "1:00",
		// and the failing test below sets it to 3 to get "0:03".
		Assert.Equal("1:00", Text("TimerText"));
		// Reading the pointer's road before driving makes it possible to check later that the car
		// really stopped on it.
		Road pickup = RoadAt(Missions.taxiDestinationPointer.transform.position);
		TaxiCharacter passenger = Missions.currentTaxiCharacter;
		Assert.True(passenger.gameObject.activeSelf);
		Assert.Equal(NavigationController.GetCharacterPosition(pickup.coordinates), passenger.transform.position);

		// The pointer is never released here, so the car keeps driving along the route through
		// both legs.
		Touch();
		Until(() => MissionsController.CurrentState == State.TaxiMovingToFinishCity, 30);
		Assert.Same(pickup, Car.currentRoad);
		Road dropOff = RoadAt(Missions.taxiDestinationPointer.transform.position);
		// The drop-off road must be at least 200 world units from the pick-up road.
		Assert.True(Vector3.Distance(pickup.transform.position, dropOff.transform.position) >= 200);
		// The countdown ends with the pick-up.
		Host.Run(1.1f);
		Assert.False(Shown("TimerPanel"));

		// Reaching this panel also means no failure came first, which the later MissionFailedPanel
		// check confirms.
		Until(() => Shown("MissionCompletePanel"), 40);
		Assert.Same(dropOff, Car.currentRoad);
		Assert.False(Missions.taxiDestinationPointer.activeSelf);
		Assert.True(GameSettings.IsTaxiMissionCompleted);
		Assert.Contains("Analytics MissionState: TaxiMissionComplete", Log);
		Assert.False(Shown("MissionFailedPanel"));
		Assert.Equal(CarController.DriveMode.City, Car.CurrentDriveMode);
	}

	[Fact]
	public void Taxi_HighwayPassengerBoardsAtAStopAndIsTakenToTheCity()
	{
		// Seed 9 gives a highway pick-up; the taxi's passenger and pointer both hang under the
		// same PassengerSpot.
		Start(9, 0, Mission.Police);
		Tap("TaxiPanel", "StartButton");

		// A highway pick-up gets 90 s; the passenger waits at a stop on the highway.
		Assert.Equal(State.TaxiMovingToStartHighway, MissionsController.CurrentState);
		// 90 s reads "1:30" in the same minutes:seconds format as the city's "1:00".
		Assert.Equal("1:30", Text("TimerText"));
		TaxiCharacter passenger = Missions.currentTaxiCharacter;
		Transform spot = passenger.transform.parent;
		Assert.Equal("PassengerSpot", spot.name);
		Assert.Same(spot, Missions.taxiDestinationPointer.transform.parent);

		Touch();
		// Entering the highway alone does not advance the state; that happens only once the
		// passenger boards.
		Until(() => Car.CurrentDriveMode == CarController.DriveMode.Highway, 20);
		Assert.Equal(State.TaxiMovingToStartHighway, MissionsController.CurrentState);
		Until(() => CameraController.instance.CameraMode == CameraMode.TaxiCutscene, 30);

		// Boarding: the car stops, input, HUD, city characters and traffic are off.
		Assert.Equal(CarController.DriveMode.Highway, Car.CurrentDriveMode);
		// The stop position is taken when the cutscene camera starts, and the half-second run then
		// shows the car stays within 0.5 units while the passenger walks closer.
		Vector3 stop = Car.transformRef.position;
		Assert.False(TouchController.Active);
		Assert.False(Shown("Speedometer"));
		Assert.False(Shown("CoinsPanel"));
		Assert.False(Shown("Characters"));
		Assert.False(Shown("TraficCar0"));
		float away = Vector3.Distance(passenger.transform.position, stop);
		Host.Run(0.5f);
		Assert.True(Vector3.Distance(stop, Car.transformRef.position) < 0.5f);
		Assert.True(Vector3.Distance(passenger.transform.position, stop) < away);
		float carX = Car.transformRef.position.x;

		// Seated: the passenger rides hidden in the car, which moves into the lane.
		Until(() => !passenger.gameObject.activeSelf, 3);
		Assert.Same(Car.transform, passenger.transform.parent);
		Assert.Equal(CameraMode.Highway, CameraController.instance.CameraMode);
		// After seating, the car is moved 2.7 units toward negative x, into the lane, with
		// 3-decimal precision.
		Assert.Equal(carX - 2.7f, Car.transformRef.position.x, 3);
		Assert.True(TouchController.Active);
		Assert.True(Shown("Speedometer"));
		Assert.True(Shown("CoinsPanel"));
		Assert.True(Shown("TraficCar0"));

		// From the highway the drop-off is always in the city.
		Assert.Contains("Get passenger on highway", Log);
		Assert.Contains("set finish point: True", Log);
		Assert.Equal(State.TaxiMovingToFinishCity, MissionsController.CurrentState);
		Host.Run(1.1f);
		Assert.False(Shown("TimerPanel"));
		Until(() => Car.CurrentDriveMode == CarController.DriveMode.City, 5);

		// Leaving at the drop-off: out of the car to its right, then the fade ends on the
		// complete panel and the passenger goes back to the pool.
		Until(() => passenger.gameObject.activeSelf, 40);
		Assert.Equal(MissionsController.State.TaxiMovingToFinishCity, MissionsController.CurrentState);
		Assert.Equal(CameraMode.TaxiCutscene, CameraController.instance.CameraMode);
		// The passenger should end about 4 units to the car's right; the check ignores height by
		// zeroing Y on both points and allows 1 unit.
		Vector3 right = Car.transformRef.position + Car.transformRef.right * 4;
		Until(() => Shown("Fader"), 3);
		Assert.True(Vector3.Distance(right.SetY(0), passenger.transform.position.SetY(0)) < 1);
		Assert.False(Shown("MissionCompletePanel"));
		Until(() => Shown("MissionCompletePanel"), 1);
		Assert.Equal(Missions.taxiDestinationPointer.transform.position, Car.currentRoad.transform.position);
		Assert.True(GameSettings.IsTaxiMissionCompleted);
		Assert.Equal(CameraMode.City, CameraController.instance.CameraMode);
		Assert.True(Shown("Characters"));
		Until(() => !passenger.gameObject.activeSelf, 2);
		// Back under the pool container confirms the passenger was returned to the pool rather
		// than left under the car.
		Assert.Same(Missions._taxiCharacterContainer, passenger.transform.parent);
	}
	[Fact]
	public void Taxi_CountdownRunsOutBeforeThePickUp_MissionFails()
	{
		Start(6, 0, Mission.Police);
		// Set after Start but before the tap so the countdown reads 3 s when the mission begins:
		// "0:03", then "0:02" after 1.1 s.
		Missions.maxTimeToReachCharacterCity = 3;
		Tap("TaxiPanel", "StartButton");
		TaxiCharacter passenger = Missions.currentTaxiCharacter;

		Assert.Equal("0:03", Text("TimerText"));
		Host.Run(1.1f);
		Assert.Equal("0:02", Text("TimerText"));
		Until(() => Shown("MissionFailedPanel"), 3);

		Assert.Contains("Analytics MissionState: TaxiMissionFailed", Log);
		Assert.False(Shown("TimerPanel"));
		Assert.False(Missions.taxiDestinationPointer.activeSelf);
		// A failed pick-up also hides the waiting passenger and returns it to the pool container.
		Assert.False(passenger.gameObject.activeSelf);
		Assert.Same(Missions._taxiCharacterContainer, passenger.transform.parent);
		Assert.False(TouchController.Active);
		Assert.False(GameSettings.IsTaxiMissionCompleted);

		// Confirming the failure clears mission and state to None and gives input back.
		Tap("ConfirmMissionFailedButton");
		Assert.Equal(Mission.None, MissionsController.CurrentMission);
		Assert.Equal(State.None, MissionsController.CurrentState);
		Assert.False(Shown("MissionFailedPanel"));
		Assert.True(Shown("MissionsIndicatorsPanel"));
		Assert.True(TouchController.Active);
	}

	[Fact]
	public void Taxi_CountdownRunsOutOnTheWayToTheHighway_EntranceOrStopIsClosed()
	{
		// Still in the city: the entrance opened for the pick-up closes again.
		Start(9, 0, Mission.Police);
		// 2 s is too short to leave the city, so the failure happens while the highway entrance is
		// still open for the pick-up.
		Missions.maxTimeToReachCharacterHighway = 2;
		Tap("TaxiPanel", "StartButton");
		Assert.True(RoadAt(3, 1).IsDirectionAllowed(Direction.W));
		Until(() => Shown("MissionFailedPanel"), 3);
		// All passenger seat zones have their colliders off, so no stop can take the passenger
		// after the failure.
		Assert.DoesNotContain(Object.FindObjectsOfType<PassengerSeatZone>(), zone => zone.GetComponent<Collider>().enabled);
		Assert.Equal(Direction.None, RoadAt(1, 1).allowedDirections);
		Assert.Equal(Direction.None, RoadAt(2, 1).allowedDirections);
		Assert.False(RoadAt(3, 1).IsDirectionAllowed(Direction.W));
		Assert.True(RoadAt(3, 1).HasBarrier(Direction.W));
		// 1.5 s gives the barrier animators time to reach their Closed state.
		Host.Run(1.5f);
		Assert.True(BarrierAnimatorsIn("Closed"));

		// On the highway: the stop no longer takes the passenger, and closing the window brings
		// the car back to the city with the next offer.
		Start(9, 0, Mission.Police);
		// 14 s is long enough to reach the highway; the finger is then lifted so the car stops and
		// the countdown runs out there.
		Missions.maxTimeToReachCharacterHighway = 14;
		Tap("TaxiPanel", "StartButton");
		Touch();
		Until(() => Car.CurrentDriveMode == CarController.DriveMode.Highway, 14);
		Host.PointerUp();
		Until(() => Shown("MissionFailedPanel"), 3);
		Assert.Contains("Break taxi highway", Log);
		Assert.DoesNotContain(Object.FindObjectsOfType<PassengerSeatZone>(), zone => zone.GetComponent<Collider>().enabled);

		Tap("ConfirmMissionFailedButton");
		Assert.Equal(Mission.None, MissionsController.CurrentMission);
		Until(() => Car.CurrentDriveMode == CarController.DriveMode.City, 4);
		// The car comes back into the city at (1,36), the highway exit.
		Assert.Equal(new RoadCoordinates(1, 36), Car.currentRoad.coordinates);
		Assert.True(Shown("MissionsIndicatorsPanel"));
	}

	// --- Highway ---

	[Fact]
	public void Highway_EnteredForADropOff_LeftAfterTheCompletePanel()
	{
		// Seed 30 gives a city pick-up whose drop-off lies on the highway, in the Cottages
		// district.
		Start(30, 0, Mission.Police);
		Tap("TaxiPanel", "StartButton");
		Touch();
		Until(() => MissionsController.CurrentState == State.TaxiMovingToFinishHighway, 40);

		// The entrance west of (3,1) opens and the barriers lift.
		Assert.Contains("Open highway enter", Log);
		// Both entrance roads allow travel both ways, W | E, while the entrance is open.
		Assert.Equal(Direction.W | Direction.E, RoadAt(1, 1).allowedDirections);
		Assert.Equal(Direction.W | Direction.E, RoadAt(2, 1).allowedDirections);
		Assert.True(RoadAt(3, 1).IsDirectionAllowed(Direction.W));
		Assert.False(RoadAt(3, 1).HasBarrier(Direction.W));
		Host.Run(1.5f);
		Assert.True(BarrierAnimatorsIn("Open"));

		Until(() => Car.CurrentDriveMode == CarController.DriveMode.Highway, 30);
		Assert.Equal(new RoadCoordinates(1, 1), Car.currentRoad.coordinates);
		Assert.Equal(CameraMode.Highway, CameraController.instance.CameraMode);
		Assert.True(Shown("TraficCar0"));
		Assert.Equal(CityDistricts.Cottages, Missions.currentDestinationDistrict);

		Until(() => Shown("MissionCompletePanel"), 30);
		Assert.Equal(CarController.DriveMode.Highway, Car.CurrentDriveMode);
		Assert.True(GameSettings.IsTaxiMissionCompleted);
		// The held finger is lifted before tapping Continue, and the car leaves the highway after
		// the tap.
		Host.PointerUp();
		Tap("ContinueButton");

		// Out by the exit at (1,36), heading east; the exit closes once the car has passed (3,36).
		Until(() => Car.CurrentDriveMode == CarController.DriveMode.City, 10);
		Assert.Equal(Mission.None, MissionsController.CurrentMission);
		Assert.Equal(new RoadCoordinates(1, 36), Car.currentRoad.coordinates);
		Assert.Equal(Direction.E, Car.movingDirection);
		Assert.Equal(CameraMode.City, CameraController.instance.CameraMode);
		Assert.Contains("Open highway exit", Log);
		Assert.False(RoadAt(3, 36).HasBarrier(Direction.W));
		Assert.Equal(Direction.None, RoadAt(1, 1).allowedDirections);
		// On leaving, the entrance at (3,1) is closed again with its barrier.
		Assert.True(RoadAt(3, 1).HasBarrier(Direction.W));
		Assert.True(Shown("MissionsIndicatorsPanel"));

		Touch();
		// The exit at (3,36) keeps no barrier until the car, driving again, has passed it.
		Until(() => RoadAt(3, 36).HasBarrier(Direction.W), 10);
		Assert.Equal(Direction.None, RoadAt(1, 36).allowedDirections);
		Assert.False(RoadAt(3, 36).IsDirectionAllowed(Direction.W));
		Assert.False(Shown("TraficCar0"));
	}

	// --- Police ---

	[Fact]
	public void Police_CriminalsCatch_ChasedOntoTheHighwayAndCaught()
	{
		// No save here, so the Police panel is used from a fresh start; seed 6 gives the
		// CriminalsCatch kind.
		Start("Game", 6);
		Tap("PolicePanel", "StartButton");
		Assert.Contains("Analytics MissionState: PoliceMissionStarted", Log);
		Assert.Equal(PoliceMissionType.CriminalsCatch, MissionsController.CurrentPoliceMissionType);

		// The start scene: no input, no HUD, still the taxi; then the police car with its siren.
		Assert.False(TouchController.Active);
		Assert.False(Shown("Speedometer"));
		Assert.Equal("TaxiModel", Car.CarModel.name);
		// The model swap and siren are awaited through the log line rather than a fixed delay.
		Until(() => Log.Contains("police mission: CriminalsCatch"), 5);
		Assert.Equal("PoliceModel", Car.CarModel.name);
		Assert.True(Shown("PoliceSirenLight"));
		Assert.True(TouchController.Active);
		Assert.True(Shown("Speedometer"));
		Assert.Equal(State.PoliceCatchACriminalPrepare, MissionsController.CurrentState);

		Touch();
		Until(() => MissionsController.CurrentState == State.PoliceCatchACriminalSearching, 30);
		// One more frame before checking the criminals' car, which is expected active only after
		// the state switch has run.
		Host.Frame();
		Assert.True(Missions.criminalsCar.gameObject.activeSelf);
		Road hideout = RoadAt(Missions.criminalsCar.transform.position);
		Assert.True(hideout.IsAllowedToStop);

		Until(() => MissionsController.CurrentState == State.PoliceCatchACriminalChasing, 30);
		Assert.Same(hideout, Car.currentRoad);
		Assert.True(Shown("TimerPanel"));
		// The timer text is read a frame after the chase starts; it should then show the full
		// "1:00".
		Host.Frame();
		Assert.Equal("1:00", Text("TimerText"));

		Until(() => MissionsController.CurrentState == State.PoliceCatchACriminalHighwayCatching, 30);
		Assert.Contains("HIGHWAY CATCHING", Log);
		Assert.Equal(CarController.DriveMode.Highway, Car.CurrentDriveMode);

		Until(() => MissionsController.CurrentMission == Mission.None, 20);
		// The car stops, with movingCoef at 0, as soon as the mission ends, before the complete
		// panel appears.
		Assert.Equal(0, Car.movingCoef);
		Until(() => Shown("MissionCompletePanel"), 8);
		Assert.Contains("Analytics MissionState: PoliceMissionComplete", Log);
		Assert.True(GameSettings.IsPoliceMissionCompleted);
		Assert.False(Missions.criminalsCar.gameObject.activeSelf);
		Assert.False(Shown("TimerPanel"));
		Assert.False(Shown("MissionFailedPanel"));
	}

	[Fact]
	public void Police_CarStealing_ThievesCaughtInTheCity()
	{
		// Seed 3 gives the CarStealing kind, caught in the city within 4 units and never on the
		// highway.
		Start("Game", 3);
		Tap("PolicePanel", "StartButton");
		Assert.Equal(PoliceMissionType.CarStealing, MissionsController.CurrentPoliceMissionType);
		Touch();
		Until(() => MissionsController.CurrentState == State.PoliceCatchACriminalChasing, 40);
		Until(() => MissionsController.CurrentMission == Mission.None, 30);

		Assert.Equal(CarController.DriveMode.City, Car.CurrentDriveMode);
		Assert.True(Vector3.Distance(Missions.criminalsCar.transform.position, Car.transformRef.position) <= 4);
		Until(() => Shown("MissionCompletePanel"), 8);
		Assert.DoesNotContain("HIGHWAY CATCHING", Log);
		Assert.True(GameSettings.IsPoliceMissionCompleted);
	}

	[Fact]
	public void Police_MoneyGathering_BagsThrownByTheRobbersFlyToTheirCounterAndAreGathered()
	{
		// Seed 9 gives MoneyGathering.
		Start("Game", 9);
		UIManager ui = Missions.uiManager;
		Tap("PolicePanel", "StartButton");
		Assert.Equal(PoliceMissionType.MoneyGathering, MissionsController.CurrentPoliceMissionType);
		// The start scene hides the HUD; it comes back with the police speedometer.
		Host.Run(1);
		Assert.False(Shown("Speedometer") || Shown("CoinsPanel"));
		Until(() => Shown("Speedometer"), 10);
		Assert.True(Shown("CoinsPanel") && ui.arrow3Object.gameObject.activeSelf);
		Assert.Equal("PoliceSpeedometerBackSprite", ui.speedometerBackImage.sprite.name);

		// The chase: its timer sits below the bag counter's place; the progress bar follows the
		// distance to the criminals.
		Touch();
		Until(() => MissionsController.CurrentState == State.PoliceCatchACriminalChasing, 40);
		var timer = GameObject.Find("TimerPanel");
		Assert.Equal("1:00", Text("TimerText"));
		// The chase timer moves to local position (-187, -543) and takes the criminal-car sprite.
		Assert.Equal(new Vector3(-187, -543), timer.transform.localPosition);
		Assert.Equal("CriminalCarTimerSprite", timer.GetComponent<UnityEngine.UI.Image>().sprite.name);
		// The progress value is private, so it is read by reflection; after 2 s of chasing it must
		// be above 0.
		var progress = typeof(UIManager).GetField("progressBarCurrentState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Host.Run(2);
		Assert.True((float)progress.GetValue(ui) > 0);

		// A few seconds into the chase the robbers throw bags; the bag counter takes the timer's place.
		Until(() => Shown("MoneyBagsGatheringPanel"), 10);
		// The counter counts up to 10 bags; it starts at "0 / 10" and the timer panel goes away.
		Assert.Equal("0 / 10", Text("MoneyGatheringText"));
		Assert.False(Shown("TimerPanel"));

		// Each bag picked flies to the counter, which counts it when it lands.
		Until(() => Live("MoneyBagUI").Any(), 10);
		var bag = Live("MoneyBagUI")[0];
		// A bag still flying has not been counted yet, so the counter still reads "0 / 10".
		Assert.Equal("0 / 10", ui.moneyGatheringText.text);
		// Within 1.5 s the bag lands on pickedBagsTarget within 0.01 units, and the counter then
		// shows between 1 and 9.
		Until(() => !bag.activeSelf, 1.5f);
		Assert.True(Vector3.Distance(ui.pickedBagsTarget.position, bag.transform.position) < 0.01f);
		Assert.Matches("^[1-9] / 10$", ui.moneyGatheringText.text);
		Until(() => AudioController.IsSoundPlaying("money_sound"), 1);

		// They escape: the rest of the ten bags lie about the city.
		Until(() => MissionsController.CurrentState == State.PoliceGatheringMoneyBags, 10);
		Assert.False(Missions.criminalsCar.gameObject.activeSelf);
		Assert.False(Shown("PoliceSirenLight"));
		// After the escape, between 1 and 10 bags remain live in the MoneyBag pool to be gathered.
		Assert.InRange(Live("MoneyBag").Count, 1, 10);

		Until(() => Shown("MissionCompletePanel"), 60);
		Assert.Equal("10 / 10", Missions.uiManager.moneyGatheringText.text);
		Assert.False(Shown("MoneyBagsGatheringPanel"));
		Assert.Empty(Live("MoneyBag"));
		// The mission stays current until Continue is tapped, even though it is already marked
		// completed.
		Assert.Equal(Mission.Police, MissionsController.CurrentMission);
		Assert.True(GameSettings.IsPoliceMissionCompleted);

		Host.PointerUp();
		Tap("ContinueButton");
		Until(() => MissionsController.CurrentMission == Mission.None, 5);
	}

	[Fact]
	public void Police_ChaseTimeRunsOut_MissionFails()
	{
		Start("Game", 6);
		Tap("PolicePanel", "StartButton");
		Assert.Equal(PoliceMissionType.CriminalsCatch, MissionsController.CurrentPoliceMissionType);
		Touch();
		Until(() => MissionsController.CurrentState == State.PoliceCatchACriminalChasing, 30);
		// The police car stops; the criminals flee and never come its way.
		Host.PointerUp();
		Host.Run(1.1f);
		Assert.Equal("0:59", Text("TimerText"));

		Until(() => Shown("MissionFailedPanel"), 60);
		Assert.Contains("Break police mission", Log);
		Assert.Contains("Analytics MissionState: PoliceMissionFailed", Log);
		Assert.Equal(Mission.None, MissionsController.CurrentMission);
		Assert.Equal(State.None, MissionsController.CurrentState);
		Assert.False(Missions.criminalsCar.gameObject.activeSelf);
		Assert.False(Shown("PoliceSirenLight"));
		Assert.False(Shown("TimerPanel"));
		// After the failure, no route is left from the car's road.
		Assert.Equal(Direction.None, Navigation.GetNavigationDirection(Car.currentRoad));
		Assert.False(GameSettings.IsPoliceMissionCompleted);

		Tap("ConfirmMissionFailedButton");
		Assert.False(Shown("MissionFailedPanel"));
		Assert.True(Shown("MissionsIndicatorsPanel"));
	}

	// --- Fire fight ---

	static HouseWithFire BurningHouse { get { return Object.FindObjectsOfType<HouseWithFire>().Single(house => house.fire.activeSelf); } }

	// Gathers the three barrels asked for and drives to the burning house, the finger held.
	static HouseWithFire DriveFireEngineToTheHouse()
	{
		// Police and Taxi completed in the save with seed 5; three barrels are asked for so that
		// gathering finishes quickly.
		Start(5, 0, Mission.Police, Mission.Taxi);
		Missions.neededWaterBarrelsAmount = 3;
		Tap("FireFightPanel", "StartButton");
		Assert.Contains("Analytics MissionState: FirerescueMissionStarted", Log);
		Assert.Equal("FireFightModel", Car.CarModel.name);
		Assert.Equal(State.FireFightGatheringWater, MissionsController.CurrentState);
		Assert.True(Shown("WaterGatheringPanel"));
		Assert.True(Live("WaterBarrel").Count >= 3);

		Touch();
		Until(() => Missions.uiManager.waterGatheringSlider.value > 0, 20);
		// One barrel out of three fills the slider to 1/3, checked to 4 decimals, and all three
		// fill it to 1.
		Assert.Equal(1 / 3f, Missions.uiManager.waterGatheringSlider.value, 4);
		Until(() => MissionsController.CurrentState == State.FireFightMovingToFire, 20);
		Assert.Equal(1, Missions.uiManager.waterGatheringSlider.value);
		Assert.Empty(Live("WaterBarrel"));
		HouseWithFire house = BurningHouse;
		Assert.Equal(house.houseRoad.transform.position, Missions.fireFightDestinationPointer.transform.position);

		Until(() => MissionsController.CurrentState == State.FireFightFireExtinguishing, 30);
		Assert.Same(house.houseRoad, Car.currentRoad);
		Assert.False(Missions.fireFightDestinationPointer.activeSelf);
		Assert.False(TouchController.Active);
		Assert.False(Shown("Speedometer"));
		Assert.Equal(CameraMode.FireFight, CameraController.instance.CameraMode);
		return house;
	}

	[Fact]
	public void FireFight_WaterGatheredAndFirePutOut()
	{
		HouseWithFire house = DriveFireEngineToTheHouse();
		// Counts live coins before the fire is put out so that the reward coins spawned by the
		// rescue can be detected.
		int coins = Live("Coins").Count;

		// The finger stays down: after the rescue the hose sprays until the fire is out.
		Until(() => !house.fire.activeSelf, 15);
		Until(() => Shown("MissionCompletePanel"), 1);
		Assert.Contains("Analytics MissionState: FirerescueMissionComplete", Log);
		Assert.True(GameSettings.IsFireFightMissionCompleted);
		Assert.False(Shown("Hose"));
		Assert.False(Shown("WaterGatheringPanel"));
		// The hose used about half the tank: 0.5, checked to 1 decimal.
		Assert.Equal(0.5f, Missions.uiManager.waterGatheringSlider.value, 1);
		Assert.Equal(CameraMode.City, CameraController.instance.CameraMode);
		Assert.True(TouchController.Active);
		Assert.True(Shown("Speedometer"));
		Assert.True(Live("Coins").Count > coins);
	}

	[Fact]
	public void FireFight_WaterRunsOutBeforeTheFire_MissionFails()
	{
		HouseWithFire house = DriveFireEngineToTheHouse();
		// The pointer is lifted and 8 s pass before the loop, so the hose starts from idle.
		Host.PointerUp();
		Host.Run(8);
		bool lowWaterShown = false;
		// Short bursts: the fire grows back between them.
		while (house.fire.activeSelf)
		{
			Touch();
			Host.Run(1);
			if (!house.fire.activeSelf)
				break;
			Assert.True(Shown("Hose"));
			float sprayed = house.fire.transform.localScale.x;
			Host.PointerUp();
			Host.Run(1.5f);
			// OutOfWater only needs to be seen during one pause; the flag keeps it across passes.
			lowWaterShown |= Shown("OutOfWater");
			if (house.fire.activeSelf)
				Assert.True(house.fire.transform.localScale.x > sprayed);
			Assert.False(Shown("MissionCompletePanel"));
		}
		Until(() => Shown("MissionFailedPanel"), 1);
		Assert.True(lowWaterShown);
		Assert.Contains("Analytics MissionState: FirerescueMissionFailed", Log);
		// The failure leaves the water slider at 0.
		Assert.Equal(0, Missions.uiManager.waterGatheringSlider.value);
		Assert.False(GameSettings.IsFireFightMissionCompleted);
		Assert.False(Shown("WaterGatheringPanel"));

		Tap("ConfirmMissionFailedButton");
		Assert.Equal(Mission.None, MissionsController.CurrentMission);
		Assert.True(Shown("MissionsIndicatorsPanel"));
	}

	// --- Turns at crossroads ---

	// The coins just before and just after the car enters the road past the crossroad at (x,y).
	static (int before, int after, Road next) ThroughCrossroad(int x, int y)
	{
		// Waits up to 30 s for the car to reach the crossroad itself.
		Until(() => Car.currentRoad.coordinates == new RoadCoordinates(x, y), 30);
		int before = 0;
		// Each frame on the crossroad stores the coin count; the first frame on another road ends
		// the wait. So before is the last count on the crossroad and after the first count past
		// it: for example 5 then 6 returns (5, 6, next).
		Until(() =>
		{
			if (Car.currentRoad.coordinates != new RoadCoordinates(x, y))
				return true;
			before = CoinsManager.instance.Coins;
			return false;
		}, 3);
		return (before, CoinsManager.instance.Coins, Car.currentRoad);
	}

	[Fact]
	public void Turns_WithTheRouteEarnACoin_AgainstItCostsOne()
	{
		// Seed 6 with a taxi mission, so the crossroads lie on a known route.
		Start(6, 0, Mission.Police);
		Tap("TaxiPanel", "StartButton");
		Touch();
		// The route to the passenger turns east at (3,15).
		var turn = ThroughCrossroad(3, 15);
		Assert.Equal(new RoadCoordinates(4, 15), turn.next.coordinates);
		// Turning with the route adds exactly one coin.
		Assert.Equal(turn.before + 1, turn.after);

		// With the passenger on board the route turns south at (9,15); a left swipe goes north.
		Until(() => Car.currentRoad.coordinates == new RoadCoordinates(8, 15), 20);
		Assert.Equal(State.TaxiMovingToFinishCity, MissionsController.CurrentState);
		// Stopped until the passenger has had his say; then the operator tells off the wrong turn.
		Host.PointerUp();
		Until(() => !AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlayingAny(), 10);
		Touch();
		// A left swipe takes the car north to (9,14) against a route that turns south, costing one
		// coin and one of hp-6, hp-7 or hp-8.
		Example.Program.Swipe(false);
		turn = ThroughCrossroad(9, 15);
		Assert.Equal(new RoadCoordinates(9, 14), turn.next.coordinates);
		Assert.Equal(turn.before - 1, turn.after);
		// Assert.Contains with a predicate passes if any one of the three lines is playing.
		Assert.Contains(new[] { "hp-6", "hp-7", "hp-8" }, AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlaying);
		// A new route is found from there.
		Assert.NotEqual(Direction.None, Navigation.GetNavigationDirection(Car.currentRoad));
	}

	[Fact]
	public void Turns_WithoutAMission_CountNothing()
	{
		// Without a mission there is no route: the car goes straight on to (3,14) and the coin
		// count is unchanged.
		Start("Game", 6);
		Touch();
		var turn = ThroughCrossroad(3, 15);
		Assert.Equal(new RoadCoordinates(3, 14), turn.next.coordinates);
		Assert.Equal(turn.before, turn.after);
		Assert.Equal(Direction.None, Navigation.GetNavigationDirection(Car.currentRoad));

		// A right swipe heading east, then the bend at (9,1): the car turns right against its
		// heading at the next crossroad, west at (9,8).
		Until(() => Car.currentRoad.coordinates == new RoadCoordinates(5, 1), 20);
		// Swiped right at (5,1), heading east, the turn is kept past the bend at (9,1) and taken
		// at (9,8), which leads to (8,8).
		Example.Program.Swipe(true);
		Assert.Equal(new RoadCoordinates(8, 8), ThroughCrossroad(9, 8).next.coordinates);
	}
}
