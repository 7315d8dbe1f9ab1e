/*
 * Runs the game's three mission kinds (police, taxi and fire fight) one at a time. It offers a
 * single mission on the missions panel, and when the player confirms, it drives that mission
 * through a `State` machine. Navigation arrivals, pickups, cutscenes and timers advance that
 * machine, and each finish or failure leads back to offering the next mission. The component is a
 * scene singleton reached through `instance` and static accessors. `mission`, `state` and
 * `policeMissionType` are the shared state that every callback checks, and `Mission.None` means
 * idle. The highway entrance and exit are opened and closed by rewriting fixed road-grid cells and
 * calling `navigationController.Init()`, and `Start` must set up the pool, operator and phrases
 * before the first offer.
 */
using DG.Tweening;
using OBTAVEL;
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using OBTAVEL.AssetBundles;
using Spine.Unity;

public class MissionsController : MonoBehaviour
{
	[Header("General settings")]
	public float averageDelayBeforeNewMission = 5f;
	/// <summary>
	/// Seconds an offered mission stays on the panel before `ResetMissionCoroutine` replaces it
	/// with the next one, counted from `lastMissionBecameAvailableTime`.
	/// </summary>
	public float missionChangeDelay = 60f;
	/// <summary>
	/// Seconds between reminders about the offered mission while nothing is running.
	/// </summary>
	public float missionRemindDelay = 21f;

	[Header("Taxi settings")]
	[Range(0, 1)] public float probabilityOfStartAtCity = 0.7f;
	/// <summary>
	/// Used the same way for the drop-off, but it is overridden to a city drop-off whenever the car
	/// is already on the highway.
	/// </summary>
	[Range(0, 1)] public float probabilityOfFinishAtCity = 0.7f;
	public float minDistanceBetweenStartAndFinish = 20f;
	/// <summary>
	/// Countdown seconds `TaxiCountdown` gives the player to reach a city pickup before the taxi
	/// mission breaks.
	/// </summary>
	public int maxTimeToReachCharacterCity = 60;
	/// <summary>
	/// Countdown seconds for a highway pickup, read when the state is `TaxiMovingToStartHighway`.
	/// </summary>
	public int maxTimeToReachCharacterHighway = 90;

	[Header("Police settings")]
	public int totalMoneyBagsAmount = 10;

	[Header("Fire Fight settings")]
	public int neededWaterBarrelsAmount = 15;

	[Header("References")]
	public NavigationController navigationController;
	public CharactersController charactersController;
	public CarController carController;
	public CoinsManager coinsManager;
	public SpawnController spawnController;
	public UIManager uiManager;
	public FireMissionController fireMissionController;
	public List<Animator> railRoadBarriersAnimators;
	public PoliceCutsceneController policeCutsceneController;
	public SkeletonGraphic operatorCutscene;


	/// <summary>
	/// Set by the first `Awake`. The static properties and static methods dereference it, so they
	/// need this component to be awake in the scene.
	/// </summary>
	public static MissionsController instance;

	/// <summary>
	/// District of the current taxi drop-off. The highway drop-off sets it to `Cottages`.
	/// </summary>
	[HideInInspector] public CityDistricts currentDestinationDistrict;

	/// <summary>
	/// Road-grid cell at the highway entrance. Navigation targets it whenever the car has to drive
	/// onto the highway, and `OpenHighwayEnter` unlocks the same cell.
	/// </summary>
	private RoadCoordinates highwayEnterRoadCoordinates = new RoadCoordinates(1, 1);

	/// <summary>
	/// Sub-step of the running mission. Navigation and pickup callbacks branch on it, and it is
	/// `None` when idle.
	/// </summary>
	[SerializeField] private State state;
	/// <summary>
	/// `Mission.None` means nothing is running. Offers and `StartNewMission` only proceed in that
	/// case, and any other value (including `HighwayPrepare`) blocks them.
	/// </summary>
	[SerializeField] private Mission mission;
	[SerializeField] private PoliceMissionType policeMissionType;

	/// <summary>
	/// Grid cell of the taxi pickup. The city drop-off must lie at least 200 units from it.
	/// </summary>
	private RoadCoordinates currentStartPoint;
	/// <summary>
	/// Grid cell of the taxi drop-off. It keeps its value after the trip, so the next city pickup
	/// is re-rolled until it differs from it.
	/// </summary>
	private RoadCoordinates currentFinishPoint;

	/// <summary>
	/// Handle of the offer timer, kept so that confirming a mission can stop it.
	/// </summary>
	private Coroutine resetMissionCorotine;

	/// <summary>
	/// Roads holding active money bags. The list is re-sorted by distance to the car before each
	/// navigation target is picked, and an entry is removed when its bag is picked.
	/// </summary>
	private List<Road> moneyBagsList = new List<Road>();
	/// <summary>
	/// Rotation order of missions. Its order sets panel positions and prices, and after all
	/// missions are complete the head is offered and moved to the back.
	/// </summary>
	private List<Mission> missionsQueue = new List<Mission>() { Mission.Police, Mission.Taxi, Mission.FireFight };
	/// <summary>
	/// Rotation of police sub-missions. It is shuffled in `StartMissionController` and rotated
	/// head-to-back in `StartPoliceMission`.
	/// </summary>
	private List<PoliceMissionType> policeMissionsQueue = new List<PoliceMissionType>() { PoliceMissionType.CarStealing, PoliceMissionType.CriminalsCatch, PoliceMissionType.MoneyGathering };
	/// <summary>
	/// Mission chosen on a panel, held between `StartNewMission` and the confirm or cancel
	/// handlers.
	/// </summary>
	private Mission nextMissionToStart;
	/// <summary>
	/// Set once a bag has become the navigation target and cleared on arrival or pickup. While it
	/// is set, `NavigateToNextClosestBag` does nothing.
	/// </summary>
	private bool moneyGatherHasActiveDestination;
	/// <summary>
	/// `Time.timeSinceLevelLoad` value when the current offer began, which is the base for the
	/// change delay.
	/// </summary>
	private float lastMissionBecameAvailableTime;
	/// <summary>
	/// `Time.timeSinceLevelLoad` value of the last reminder, which is the base for the remind
	/// delay.
	/// </summary>
	private float lastMissionRemindTime;


	public Transform _taxiCharacterContainer;
	public GameObject _taxiCharacterPrefab;
	/// <summary>
	/// Queue of two pre-made taxi clients. A placement dequeues one, and `ReturnTaxiClientToPool`
	/// puts it back. Dequeuing from an empty `Queue&lt;T&gt;` throws.
	/// </summary>
	private Queue<TaxiCharacter> _taxiClientsPool = default;
	/// <summary>
	/// Client currently placed for the taxi mission. `BreakTaxiMission` returns it to the pool.
	/// </summary>
	public TaxiCharacter currentTaxiCharacter = default;
	public Operator _operator = default;


	/// <summary>
	/// Animator trigger IDs computed in `Start`, shared by all railroad barrier animators.
	/// </summary>
	private int openRailroadBarrierParameter;
	private int closeRailroadBarrierParameter;

	//Fire fight 
	private int currentGatheredWaterBarrels;

	//police
	private int currentlyGatheredMoneyBags;

	[Space(5f)]
	public Transform roadsContainer;
	public GameObject taxiDestinationPointer;
	public GameObject fireFightDestinationPointer;

	public CriminalsAutopilot criminalsCar;

	//Mission states
	public static State CurrentState { get { return instance.state; } }

	public static Mission CurrentMission { get { return instance.mission; } }

	public static PoliceMissionType CurrentPoliceMissionType { get { return instance.policeMissionType; } }

	[Space(5f)]
	public CarPanel taxiPanel;
	public CarPanel policePanel;
	public CarPanel fireFightPanel;

	//Unity events
	private void Awake()
	{
		// Only the first instance registers itself. A later copy keeps running its own `Start` but
		// is not reachable through the static members.
		if (instance == null)
		{
			instance = this;
		}
	}

	private void Start()
	{
		// Hashes the trigger names once so the barrier methods can call `SetTrigger` by integer
		// ID.
		openRailroadBarrierParameter = Animator.StringToHash("open");
		closeRailroadBarrierParameter = Animator.StringToHash("close");

		// Order matters. The pool and operator phrases must exist before `StartMissionController`
		// can offer and later start missions. `InitOperatorsPhrases` also subscribes to the fire
		// controller's events.
		InitTaxiClientsPool();
		_operator.InitOperator();
		InitOperatorsPhrases();
		StartMissionController();
	}

	#region Taxi missions
	/// <summary>
	/// Creates exactly two clients from the prefab and parks them in the pool. Each client's
	/// `OnReturnToPool` event routes back to `ReturnTaxiClientToPool`, so a client can send itself
	/// home.
	/// </summary>
	private void InitTaxiClientsPool()
    {
		_taxiClientsPool = new Queue<TaxiCharacter>();
		for (var i = 0; i < 2; ++i)
        {
			var clientObject = Instantiate(_taxiCharacterPrefab);
			var client = clientObject.GetComponent<TaxiCharacter>();
			ReturnTaxiClientToPool(client);
			client.OnReturnToPool += ReturnTaxiClientToPool;
		}
	}
	/// <summary>
	/// Hides the client, parents it under the container at the local origin, and enqueues it for
	/// the next placement.
	/// </summary>
	private void ReturnTaxiClientToPool(TaxiCharacter clientToReturn)
    {
		clientToReturn.gameObject.SetActive(false);
		clientToReturn.transform.SetParent(_taxiCharacterContainer);
		clientToReturn.transform.localPosition = Vector3.zero;
		_taxiClientsPool.Enqueue(clientToReturn);
	}
    #endregion
    #region Mission start and reset
    /// <summary>
    /// Before every mission is complete, each completed mission is moved to the back of the queue
    /// (`Remove` then `Add`), so the rest keep their relative order. For example, with only police
    /// done, [Police, Taxi, FireFight] becomes [Taxi, FireFight, Police]. Once all are complete,
    /// the queue is shuffled instead. The police sub-missions are reshuffled on every call.
    /// </summary>
    public void StartMissionController(bool openMissionsPanelOnStart = true)
    {
		if (GameSettings.AllMissionsCompleted)
		{
			missionsQueue.Shuffle();
		}
		else
        {
			if (GameSettings.IsPoliceMissionCompleted)
			{
				missionsQueue.Remove(Mission.Police);
				missionsQueue.Add(Mission.Police);
			}
			if (GameSettings.IsTaxiMissionCompleted)
			{
				missionsQueue.Remove(Mission.Taxi);
				missionsQueue.Add(Mission.Taxi);
			}
			if (GameSettings.IsFireFightMissionCompleted)
			{
				missionsQueue.Remove(Mission.FireFight);
				missionsQueue.Add(Mission.FireFight);
			}
		}

		policeMissionsQueue.Shuffle();
		MakeAvailableNextMission(openMissionsPanelOnStart);
	}

	/// <summary>
	/// Does nothing while a mission runs. Otherwise it resets both timers, disables every panel,
	/// reorders the panels from the queue and restarts the offer timer. Until all missions are
	/// complete it offers in fixed priority (police, then taxi, then fire), whatever the queue
	/// says. The first time all three flags are set, it marks everything completed and resets the
	/// queue to its default order.
	/// </summary>
	private void MakeAvailableNextMission(bool openMissionsPanel = true)
	{
		if (CurrentMission != Mission.None)
		{
			return;
		}
		lastMissionBecameAvailableTime = Time.timeSinceLevelLoad;
		lastMissionRemindTime = Time.timeSinceLevelLoad;
		DisableAllMissions();

		// The panels are reordered before the rotation below, so panel positions and prices
		// reflect the queue as it was before this offer.
		ReorderMissionPanels();
		// A new timer is started on every offer. When it runs out it calls this method again,
		// which is what keeps offers cycling.
		resetMissionCorotine = StartCoroutine(ResetMissionCoroutine());

		if (GameSettings.AllMissionsCompleted)
		{
			// Offers the queue head and moves it to the back. For example, [Police, Taxi,
			// FireFight] offers Police and leaves [Taxi, FireFight, Police].
			Mission missionType = missionsQueue[0];
			missionsQueue.RemoveAt(0);
			missionsQueue.Add(missionType);
			MakeAvailableMission(missionType);
		}
		else if(!GameSettings.IsPoliceMissionCompleted)
        {
			MakeAvailableMission(Mission.Police);
        }
		else if (!GameSettings.IsTaxiMissionCompleted)
        {
			MakeAvailableMission(Mission.Taxi);
        }
		else if (!GameSettings.IsFireFightMissionCompleted)
        {
			MakeAvailableMission(Mission.FireFight);
        }
		else
		{
			GameSettings.AllMissionsCompleted = true;
			missionsQueue.Clear();
			missionsQueue.Add(Mission.Police);
			missionsQueue.Add(Mission.Taxi);
			missionsQueue.Add(Mission.FireFight);
			Mission missionType = missionsQueue[0];
			missionsQueue.RemoveAt(0);
			missionsQueue.Add(missionType);
			MakeAvailableMission(missionType);
		}

		if (openMissionsPanel)
		{
			UIManager.instance.ShowMissionsIndicatorsPanel(true);
		}
	}

	/// <summary>
	/// Gives each panel the sibling index equal to its queue position, so the panel order and
	/// prices follow the queue.
	/// </summary>
	private void ReorderMissionPanels()
	{
		for (int i = 0; i < missionsQueue.Count; i++)
		{
			SetMissionPanelSiblingIndex(missionsQueue[i], i);
		}
	}

	private void SetMissionPanelSiblingIndex(Mission mission, int index)
	{
		if (mission == Mission.Taxi)
		{
			taxiPanel.transform.SetSiblingIndex(index);
			taxiPanel.SetPrice(GetPriceForMissionQueueIndex(index));
			taxiPanel.UpdateUI();
		}
		else if (mission == Mission.Police)
		{
			policePanel.transform.SetSiblingIndex(index);
			policePanel.SetPrice(GetPriceForMissionQueueIndex(index));
			policePanel.UpdateUI();
		}
		else if (mission == Mission.FireFight)
		{
			fireFightPanel.transform.SetSiblingIndex(index);
			fireFightPanel.SetPrice(GetPriceForMissionQueueIndex(index));
			fireFightPanel.UpdateUI();
		}
	}

	/// <summary>
	/// Price by position: 0 for index 0, 200 for index 1, and 400 for index 2 or more.
	/// </summary>
	private int GetPriceForMissionQueueIndex(int queueIndex)
	{
		if (queueIndex == 0)
		{
			return 0;
		}else if (queueIndex == 1)
		{
			return 200;
		}
		return 400;
	}

	/// <summary>
	/// Ticks once per second while the offer is still within `missionChangeDelay` and no mission
	/// has started. It sends a reminder each time `missionRemindDelay` has passed since the last
	/// one, and shows a countdown only after all missions are complete. For example, an offer made
	/// at t=10 with a delay of 60 reminds at about t=32 and t=54, then exits once t reaches 70. On
	/// exit it calls `MakeAvailableNextMission`, which does nothing if a mission is already
	/// running.
	/// </summary>
	IEnumerator ResetMissionCoroutine()
	{
		while (Time.timeSinceLevelLoad < missionChangeDelay + lastMissionBecameAvailableTime && CurrentMission == Mission.None)
		{
			if (Time.timeSinceLevelLoad > missionRemindDelay + lastMissionRemindTime && CurrentMission == Mission.None)
			{
				lastMissionRemindTime = Time.timeSinceLevelLoad; 
				RemingAboutCurrentMission();
			}

			if (GameSettings.AllMissionsCompleted)
			{
				uiManager.UpdateMissionsIndicatorTimer((missionChangeDelay + lastMissionBecameAvailableTime) - Time.timeSinceLevelLoad);
			}

			yield return new WaitForSeconds(1);
		}
		MakeAvailableNextMission();
	}

	private void RemingAboutCurrentMission()
	{
		uiManager.RemingAboutCurrentMission();
	}

	/// <summary>
	/// Any value other than `Taxi` or `Police` falls through to fire fight.
	/// </summary>
	private void MakeAvailableMission(Mission mission)
	{
		if (mission == Mission.Taxi)
		{
			MakeAvalableTaxiMission();
		}
		else if (mission == Mission.Police)
		{
			MakeAvalablePoliceMission();
		}
		else
		{
			MakeAvalableFireFightMission();
		}
	}

	private void DisableAllMissions()
	{
		DisableTaxiMission();
		DisablePoliceMission();
		DisableFireFightMission();
	}
	#endregion
	#region Start new mission
	/// <summary>
	/// Static entry point called from a mission panel, and ignored while a mission runs. It stores
	/// the choice and shows the confirm panel with the price, which is only passed to the UI here.
	/// Touch input stays off until the player confirms or cancels.
	/// </summary>
	public static void StartNewMission(Mission missionType, int price)
	{
		if (CurrentMission != Mission.None)
		{
			return;
		}

		instance.nextMissionToStart = missionType;

		UIManager.instance.HideMissionsIndicatorsPanel();
		UIManager.instance.ShowStartMissionPanel(missionType, price);

		TouchController.Active = false;
	}

	//On Start mission confirmed
	public static void OnStartMissionConfirmed()
	{
		TouchController.Active = true;
		Time.timeScale = 1;
		CarController.instance.MuteEngine(false);
		if (instance.resetMissionCorotine != null)
		{
			instance.StopCoroutine(instance.resetMissionCorotine);
		}

		switch (instance.nextMissionToStart)
		{
			case Mission.Taxi:
				AnalyticsManager.LogEvent(GameEvents.MissionState.ToString(), "TaxiMissionStarted");
				instance.StartTaxiMission();
				CarController.instance.InitCar(CarController.CarType.Taxi);
				break;
			case Mission.Police:
				AnalyticsManager.LogEvent(GameEvents.MissionState.ToString(), "PoliceMissionStarted");
				instance.StartPoliceMission();
				break;
			case Mission.FireFight:
				AnalyticsManager.LogEvent(GameEvents.MissionState.ToString(), "FirerescueMissionStarted");
				instance.StartFireFightMission();
				CarController.instance.InitCar(CarController.CarType.FireFight);
				break;
			// An unknown or `None` choice leaves the controller idle, but mission music still
			// plays below.
			case Mission.None:
			default:
				instance.mission = Mission.None;
				break;
		}
		Game.AudioHandler.PlayMissionMusic();
	}

	/// <summary>
	/// Returns to the offer screen. The offer timer was never stopped, so it keeps counting toward
	/// the next offer.
	/// </summary>
	public static void OnStartMissionCanceled()
	{
		Time.timeScale = 1;
		CarController.instance.MuteEngine(false);
		UIManager.instance.ShowMissionsIndicatorsPanel(true);
		PauseManager.SetPause(false);
		TouchController.Active = true;
	}
	#endregion

	public void OnAllCoinsTapped()
	{
		FinishMission();
	}

	/// <summary>
	/// Clears the mission and its state. In the city the next mission is offered at once. On the
	/// highway the car is first led off after 3 seconds, and `OnHighwayLeaved` makes the offer once
	/// the city is reached.
	/// </summary>
	public void FinishMission()
	{
		mission = Mission.None;
		state = State.None;

		TouchController.Active = true;
		Game.AudioHandler.PlayDeffaultSounds();
		if (CarController.instance.CurrentDriveMode == CarController.DriveMode.City)
		{ 
			MakeAvailableNextMission();
		}
		else
		{
			LeaveHighway(3);
		}
	}

	#region Navigation events
	/// <summary>
	/// Routes a navigation arrival to the running mission's handler. When the mission is `None` or
	/// `HighwayPrepare`, the arrival is ignored.
	/// </summary>
	public void OnDestinationReached()
	{
		switch (mission)
		{
		case Mission.Taxi:
			OnDestinationReachedTaxi();
			break;
		case Mission.Police:
			OnDestinationReachedPolice();
			break;
		case Mission.FireFight:
			OnHouseWithFireReached();
			break;
		}
	}
	/// <summary>
	/// Called when the car comes off the highway. It schedules the exit to close and re-targets a
	/// pending taxi drop-off. It offers the next mission only if none is running; otherwise it
	/// resumes mission music.
	/// </summary>
	public void OnHighwayLeaved()
	{
		WaitToCloseHighwayRoad();
		
		if (CurrentMission == Mission.None)
		{
			Game.AudioHandler.PlayBackgroundMusic();
			MakeAvailableNextMission();
		}
		else
		{
			Game.AudioHandler.PlayMissionMusic();
		}

		Game.AudioHandler.PlayCityAmbient();
	}
	#endregion
	#region Taxi mission

	public void OnMissionCompletePanelClosed()
	{
		FinishMission();
	}

	public void MakeAvalableTaxiMission()
	{
		taxiPanel.OnMissionAvailable();
	}

	public void DisableTaxiMission()
	{
		taxiPanel.OnMissionDisabled();
	}

	/// <summary>
	/// The `SetStartPoint*` calls set `state`, and `TaxiCountdown` reads that state to choose its
	/// time limit, so they must run first. The operator's looping lines keep playing only while the
	/// car is still heading to the pickup.
	/// </summary>
	private void StartTaxiMission()
	{
		mission = Mission.Taxi;

		var startCity = Random.Range(0, 1f) <= probabilityOfStartAtCity;
		if (startCity)
		{
			SetStartPointCity();
			
		}
		else
		{
			SetStartPointHighway();
		}

		_operator.PlayOperatorsSequenceSpeech(OperatorSkin.Taxi, newTaxiMissionStartingSpeech, () => _operator.PlayRandomSpeechInLoop(() => state == State.TaxiMovingToStartCity || state == State.TaxiMovingToStartHighway, taxiMissionSpeechesInfinite, 15, 20, 5), true, true, 0.7f);
		StartCoroutine(TaxiCountdown());
	}


	/// <summary>
	/// The limit is read from the state when the coroutine starts. The loop shows and decrements it
	/// once per second, and stops early when the pickup is reached (state changes) or the mission
	/// ends. Only a counter that reached zero breaks the mission. For example, with 60 it shows 60
	/// down to 1, and after 60 ticks it breaks.
	/// </summary>
	IEnumerator TaxiCountdown()
	{
		var timeBeforeTaxiMissionBreak = state == State.TaxiMovingToStartCity ? maxTimeToReachCharacterCity : maxTimeToReachCharacterHighway;
		uiManager.ShowTimerPanel();

		while (mission == Mission.Taxi && (state == State.TaxiMovingToStartCity || state == State.TaxiMovingToStartHighway) && timeBeforeTaxiMissionBreak > 0)
		{
			uiManager.UpdateTimerPanel(timeBeforeTaxiMissionBreak);
			timeBeforeTaxiMissionBreak--;
			yield return new WaitForSeconds(1);
		}

		if (timeBeforeTaxiMissionBreak <= 0)
		{
			BreakTaxiMission();
		}
		UIManager.instance.HideTimerPanel();
	}

	/// <summary>
	/// Takes a client from the pool, stands it at the pickup road's character position, and hands
	/// it to the taxi cutscene.
	/// </summary>
	public void PlaceMissioncharacterAtCity(RoadCoordinates startPoint)
	{
		var positionToPlace = NavigationController.GetCharacterPosition(startPoint);
		var newClient = _taxiClientsPool.Dequeue();
		newClient.InitializeCharacterOnCity(positionToPlace, carController);
		TaxiCutsceneController.instance.SetTaxiCharacter(newClient);
		currentTaxiCharacter = newClient;
	}

	public void PlaceMissionCharacterAtHighway(Transform positionToPlace)
	{
		var newClient = _taxiClientsPool.Dequeue();
		newClient.InitializeCharacterOnHighway(positionToPlace, carController);
		TaxiCutsceneController.instance.SetTaxiCharacter(newClient);
		currentTaxiCharacter = newClient;
	}

	/// <summary>
	/// Re-rolls the stop road until it differs from the previous drop-off, then navigates there.
	/// The pointer is detached and placed on that road.
	/// </summary>
	private void SetStartPointCity()
	{
		state = State.TaxiMovingToStartCity;
		do
		{
			currentStartPoint = navigationController.GetRandomRoadToStop();
		} while (currentStartPoint == currentFinishPoint);

		navigationController.SetNewDestinationPoint(currentStartPoint);

		PlaceMissioncharacterAtCity(currentStartPoint);

		//set destination pointer
		taxiDestinationPointer.transform.position = navigationController.roadObjectsMap[currentStartPoint.x, currentStartPoint.y].transform.position;
		taxiDestinationPointer.transform.SetParent(null);
		taxiDestinationPointer.SetActive(true);
	}

	/// <summary>
	/// Places the passenger on the highway and opens the entrance, then navigates to the entrance
	/// cell. The pointer is parented to the passenger's spot so it follows that spot.
	/// </summary>
	private void SetStartPointHighway()
	{
		state = State.TaxiMovingToStartHighway;
		var placeToPut = HighwayController.instance.PlacePassenger();
		PlaceMissionCharacterAtHighway(placeToPut);

		OpenHighwayEnter();
		navigationController.SetNewDestinationPoint(highwayEnterRoadCoordinates);

		taxiDestinationPointer.SetActive(true);
		taxiDestinationPointer.transform.position = placeToPut.position;
		taxiDestinationPointer.transform.SetParent(placeToPut);
	}

	/// <summary>
	/// On the highway the drop-off is always in the city. The `Debug.Log` only reports the result
	/// of the roll.
	/// </summary>
	private void SetFinishPoint()
	{
		var finishCity = Random.Range(0, 1f) <= probabilityOfFinishAtCity;
		if (carController.CurrentDriveMode == CarController.DriveMode.Highway)
		{
			finishCity = true;
		}

		Debug.Log("set finish point: " + finishCity);

		if (finishCity)
		{
			SetFinishPointCity();
		}
		else
		{
			SetFinishPointHighway();
		}
	}

	/// <summary>
	/// Re-rolls the district and road while the car is in the city and the new road lies under 200
	/// units, in straight line, from the pickup. On the highway no distance check is made, because
	/// a highway pickup never set `currentStartPoint` for this trip. In the city it navigates
	/// straight there. On the highway it leaves after 3 seconds, and `WaitToCloseHighwayRoad`
	/// targets the drop-off later.
	/// </summary>
	private void SetFinishPointCity()
	{
		state = State.TaxiMovingToFinishCity;

		do
		{
			currentDestinationDistrict = navigationController.GetRandomDistrict();
			currentFinishPoint = navigationController.GetRandomRoadAtDistrict(currentDestinationDistrict);
		} while (carController.CurrentDriveMode == CarController.DriveMode.City && Vector3.Distance(navigationController[currentFinishPoint].transform.position, navigationController[currentStartPoint].transform.position) < 200);

		taxiDestinationPointer.transform.position = navigationController[currentFinishPoint].transform.position;
		taxiDestinationPointer.transform.SetParent(null);
		taxiDestinationPointer.SetActive(true);

		if (carController.CurrentDriveMode == CarController.DriveMode.City)
		{
			navigationController.SetNewDestinationPoint(currentFinishPoint);
		}
		else
		{
			LeaveHighway(3);
		}
	}

	/// <summary>
	/// Highway drop-off: it opens the entrance, routes the car to it, and puts the pointer on the
	/// drop-off spot. `currentDestinationDistrict` is fixed to `Cottages` for this case.
	/// </summary>
	private void SetFinishPointHighway()
	{
		state = State.TaxiMovingToFinishHighway;
		OpenHighwayEnter();
		navigationController.SetNewDestinationPoint(highwayEnterRoadCoordinates);

		taxiDestinationPointer.SetActive(true);

		var placeToPut = HighwayController.instance.PlacePassengerFinish();
		taxiDestinationPointer.transform.position = placeToPut.position;
		taxiDestinationPointer.transform.SetParent(placeToPut);
		currentDestinationDistrict = CityDistricts.Cottages;
	}

	/// <summary>
	/// Taxi arrival handler. A city pickup picks a drop-off and seats the passenger. A city
	/// drop-off unseats the passenger and records completion. In the highway states, an arrival
	/// while still in city mode means the entrance was reached, so the highway sequence begins. An
	/// arrival in highway mode is the pickup or drop-off itself.
	/// </summary>
	private void OnDestinationReachedTaxi()
	{
		if (state == State.TaxiMovingToStartCity)
		{
			SetFinishPoint();
			carController.SeatAPassenger(true);
		}
		else if (state == State.TaxiMovingToFinishCity)
		{
			carController.SeatAPassenger(false);
			taxiDestinationPointer.SetActive(false);

			if (!GameSettings.IsTaxiMissionCompleted)
			{
				GameSettings.IsTaxiMissionCompleted = true;
			}
		}
		else if (state == State.TaxiMovingToStartHighway)
		{
			if (carController.CurrentDriveMode == CarController.DriveMode.City)
			{
				HighwayController.instance.OnHighwayReached();
			}
			else
			{
				Debug.Log("Get passenger on highway");
				SetFinishPoint();
				taxiDestinationPointer.SetActive(false);
			}
		}
		else if (state == State.TaxiMovingToFinishHighway)
		{
			if (carController.CurrentDriveMode == CarController.DriveMode.City)
			{
				HighwayController.instance.OnHighwayReached();
			}
			else
			{
				taxiDestinationPointer.SetActive(false);
				if (!GameSettings.IsTaxiMissionCompleted)
				{
					GameSettings.IsTaxiMissionCompleted = true;
				}
			}
		}
	}

	/// <summary>
	/// Gives one coin for a correct turn in any running mission.
	/// </summary>
	public void OnMadeRightTurn()
	{
		if (CurrentMission != Mission.None)
		{
			coinsManager.AddSomeCoins(1);
		}
	}

	/// <summary>
	/// A wrong turn costs a coin only in taxi. Taxi and fire fight play a scolding line only when
	/// no voice sound is already playing, so lines never overlap.
	/// </summary>
	public void OnMadeWrongTurn()
	{
		if (CurrentMission == Mission.Taxi)
		{
			coinsManager.LooseSomeCoins(1);

			if (!AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlayingAny())
			{
				_operator.PlaySingleRandomSpeech(taxiDriverWrongTurnOperatorsSequenceSpeech, null);
			}
		}
		else if (CurrentMission == Mission.FireFight && !AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlayingAny())
		{
			_operator.PlaySingleRandomSpeech(firerescueDriverWrongTurnOperatorsSequenceSpeech, null);
		}
	}

	/// <summary>
	/// Called when the countdown runs out. It shows the failure window, stops navigation and
	/// returns the client to the pool. The mission field stays set until the failure panel closes.
	/// If the car was heading to a highway pickup, it closes the entrance again in the city, or
	/// disables the seat zones if the car is already on the highway.
	/// </summary>
	private void BreakTaxiMission()
	{
		uiManager.EnableFailedMissionWindow(Mission.Taxi);
		navigationController.StopNavigation();
		currentTaxiCharacter.ReturnToPool();
		taxiDestinationPointer.SetActive(false);
		navigationController.HideParkingCarModel();

		if (state == State.TaxiMovingToStartHighway)
		{
			if (carController.CurrentDriveMode == CarController.DriveMode.City)
			{
				CloseHighwayEnter();
			}
			else
			{
				Debug.Log("Break taxi highway");
				PassengerSeatZone.DisableAllZones();
			}
		}
	}

	/// <summary>
	/// Ends the mission only in the city. On the highway, this handler does not call
	/// `FinishMission`.
	/// </summary>
	public void OnTaxiMissionFailedPanelClosed()
	{
		if (carController.CurrentDriveMode == CarController.DriveMode.City)
		{ 
			FinishMission();
		}
	}

	#region Highway
	/// <summary>
	/// `HighwayPrepare` is a non-`None` mission value, so it blocks offers while the car is routed
	/// to the entrance.
	/// </summary>
	public void EnterHighway(bool setHighwayPrepare)
	{
		if (setHighwayPrepare)
		{
			mission = Mission.HighwayPrepare;
		}
		OpenHighwayEnter();
		navigationController.SetNewDestinationPoint(highwayEnterRoadCoordinates);
	}

	/// <summary>
	/// After the delay it starts the highway's leave sequence, then closes the entrance without
	/// re-initialising navigation and opens the exit. This way navigation is re-initialised only
	/// once, by `OpenHighwayExit`.
	/// </summary>
	public void LeaveHighway(float delay = 0)
	{
		StartCoroutine(Waiter(delay, () => 
		{
			HighwayController.instance.DelayedLeavingOfHighway();
			CloseHighwayEnter(true);
			OpenHighwayExit();
		}));
	}

	/// <summary>
	/// Opens cells (1,1) and (2,1) both west and east, opens (3,1) westward and lifts its barrier
	/// if one is present. It triggers the open animation on every barrier animator.
	/// `navigationController.Init()` runs unless `dontInit` is set, so that a batch of edits can
	/// share a single call.
	/// </summary>
	public void OpenHighwayEnter(bool dontInit = false)
	{
		Debug.Log("Open highway enter");

		navigationController.roadObjectsMap[1, 1].SetDirection(Direction.W);
		navigationController.roadObjectsMap[1, 1].SetDirection(Direction.E);
		navigationController.UpdateRoad(new RoadCoordinates(1, 1));

		navigationController.roadObjectsMap[2, 1].SetDirection(Direction.W);
		navigationController.roadObjectsMap[2, 1].SetDirection(Direction.E);
		navigationController.UpdateRoad(new RoadCoordinates(2, 1));

		navigationController.roadObjectsMap[3, 1].SetDirection(Direction.W);
		if (navigationController.roadObjectsMap[3, 1].HasBarrier(Direction.W))
		{
			navigationController.roadObjectsMap[3, 1].ToggleBarrier(Direction.W);
		}
		navigationController.UpdateRoad(new RoadCoordinates(3, 1));

		foreach (Animator anim in railRoadBarriersAnimators)
		{
			anim.SetTrigger(openRailroadBarrierParameter);
		}
		if (!dontInit)
		{
			navigationController.Init();
		}
	}

	/// <summary>
	/// Reverses `OpenHighwayEnter`. It clears every direction on (1,1) and (2,1), removes west from
	/// (3,1) and puts its barrier back if it is missing. The `HasBarrier` check keeps the toggle
	/// from removing an existing barrier.
	/// </summary>
	private void CloseHighwayEnter(bool dontInit = false)
	{
		navigationController.roadObjectsMap[1, 1].allowedDirections = Direction.None;
		navigationController.UpdateRoad(new RoadCoordinates(1, 1));

		navigationController.roadObjectsMap[2, 1].allowedDirections = Direction.None;
		navigationController.UpdateRoad(new RoadCoordinates(2, 1));

		navigationController.roadObjectsMap[3, 1].UnsetDirection(Direction.W);
		if (!navigationController.roadObjectsMap[3, 1].HasBarrier(Direction.W))
		{
			navigationController.roadObjectsMap[3, 1].ToggleBarrier(Direction.W);
		}
		navigationController.UpdateRoad(new RoadCoordinates(3, 1));

		foreach (Animator anim in railRoadBarriersAnimators)
		{
			anim.SetTrigger(closeRailroadBarrierParameter);
		}

		if (!dontInit)
		{
			navigationController.Init();
		}
	}


	/// <summary>
	/// Same cell edits as `OpenHighwayEnter`, applied to the exit row, 36.
	/// </summary>
	private void OpenHighwayExit(bool dontInit = false)
	{
		Debug.Log("Open highway exit");

		navigationController.roadObjectsMap[1, 36].SetDirection(Direction.W);
		navigationController.roadObjectsMap[1, 36].SetDirection(Direction.E);
		navigationController.UpdateRoad(new RoadCoordinates(1, 36));

		navigationController.roadObjectsMap[2, 36].SetDirection(Direction.W);
		navigationController.roadObjectsMap[2, 36].SetDirection(Direction.E);
		navigationController.UpdateRoad(new RoadCoordinates(2, 36));

		navigationController.roadObjectsMap[3, 36].SetDirection(Direction.W);
		if (navigationController.roadObjectsMap[3, 36].HasBarrier(Direction.W))
		{
			navigationController.roadObjectsMap[3, 36].ToggleBarrier(Direction.W);
		}
		navigationController.UpdateRoad(new RoadCoordinates(3, 36));

		foreach (Animator anim in railRoadBarriersAnimators)
		{
			anim.SetTrigger(openRailroadBarrierParameter);
		}

		if (!dontInit)
		{
			navigationController.Init();
		}
	}

	/// <summary>
	/// Same cell edits as `CloseHighwayEnter`, applied to the exit row, 36.
	/// </summary>
	private void CloseHighwayExit(bool dontInit = false)
	{
		navigationController.roadObjectsMap[1, 36].allowedDirections = Direction.None;
		navigationController.UpdateRoad(new RoadCoordinates(1, 36));

		navigationController.roadObjectsMap[2, 36].allowedDirections = Direction.None;
		navigationController.UpdateRoad(new RoadCoordinates(2, 36));

		navigationController.roadObjectsMap[3, 36].UnsetDirection(Direction.W);
		if (!navigationController.roadObjectsMap[3, 36].HasBarrier(Direction.W))
		{
			navigationController.roadObjectsMap[3, 36].ToggleBarrier(Direction.W);
		}
		navigationController.UpdateRoad(new RoadCoordinates(3, 36));

		foreach (Animator anim in railRoadBarriersAnimators)
		{
			anim.SetTrigger(closeRailroadBarrierParameter);
		}
		if (!dontInit)
		{
			navigationController.Init();
		}
	}

	/// <summary>
	/// Starts the exit-closing wait. If a taxi is bound for a city drop-off, it also sends
	/// navigation there now that the car is back in the city.
	/// </summary>
	public void WaitToCloseHighwayRoad()
	{
		StartCoroutine(WaitUntillCloseHighwayRoad());
		if (state == State.TaxiMovingToFinishCity)
		{
			navigationController.SetNewDestinationPoint(currentFinishPoint);
		}
	}

	/// <summary>
	/// Polls every 0.4 s until the car is on exit cell (3,36), then checks each frame until the car
	/// has left it. After a further 3 seconds it closes the exit and restores the highway defaults.
	/// The car therefore can never be shut inside the exit cell.
	/// </summary>
	IEnumerator WaitUntillCloseHighwayRoad()
	{
		carController.ResetCarHeight();
		while (carController.currentRoad.coordinates != new RoadCoordinates(3, 36))
		{
			yield return new WaitForSeconds(0.4f);
		}

		while (carController.currentRoad.coordinates == new RoadCoordinates(3, 36))
		{
			yield return null;
		}

		yield return new WaitForSeconds(3);
		CloseHighwayExit();
		carController.ResetCarHeight();
		HighwayController.instance.ResetHighwayDefaultSettings();
	}
	#endregion
	#endregion
	#region Police mission

	/// <summary>
	/// Debug shortcut that jumps straight to the searching step, skipping the cutscene, car setup
	/// and speech.
	/// </summary>
	public void DevStartChasing()
	{
		mission = Mission.Police;
		policeMissionType = PoliceMissionType.CriminalsCatch;
		state = State.PoliceCatchACriminalSearching;
		Debug.Log("Start police chasing");
	}

	public void MakeAvalablePoliceMission()
	{
		policePanel.OnMissionAvailable();
	}

	private void DisablePoliceMission()
	{
		policePanel.OnMissionDisabled();
	}

	/// <summary>
	/// Takes the head sub-mission and moves it to the back. For example, [MoneyGathering,
	/// CarStealing, CriminalsCatch] runs MoneyGathering next. The criminals' car is set up for that
	/// sub-mission while the intro cutscene plays.
	/// </summary>
	private void StartPoliceMission()
	{
		mission = Mission.Police;
		policeMissionType = policeMissionsQueue[0];
		policeMissionsQueue.RemoveAt(0);
		policeMissionsQueue.Add(policeMissionType);

		StartCoroutine(PlayStartPoliceCutScene(policeMissionType));

		taxiDestinationPointer.SetActive(false);
		criminalsCar.InitializeCar(policeMissionType);
	}

	/// <summary>
	/// Hides the HUD and blocks touch while the intro cutscene plays, then restores them and
	/// continues the mission setup.
	/// </summary>
	IEnumerator PlayStartPoliceCutScene(PoliceMissionType missionType)
	{
		UIManager.instance.HideSpeedometer();
		UIManager.instance.HideCoinsPanel();
		TouchController.Active = false;

		yield return policeCutsceneController.PlayStartCutScene(missionType);

		TouchController.Active = true;
		UIManager.instance.ShowSpeedometer();
		UIManager.instance.ShowCoinsPanel();
		OnPoliceStartCutsceneFinished();
	}

	/// <summary>
	/// Sets `state` to `None` first, so the looping "hurry" lines (see `IsPersecutionContinues`)
	/// stop. On the highway, traffic is paused during the cutscene and resumed afterward. A raid
	/// blocker position is needed only for the chase sub-missions.
	/// </summary>
	IEnumerator PlayPoliceFinishCutScene(PoliceMissionType policeMissionType, float delay = 0f)
	{

		state = State.None;
		TouchController.Active = false;
		uiManager.HideSpeedometer();
		uiManager.HideCoinsPanel();
		UIManager.instance.HideMissionsIndicatorsPanel();
		UIManager.instance.HideTimerPanel();

		Game.AudioHandler.PlayMissionCompleteSound();
		bool isOnHighWay = carController.CurrentDriveMode == CarController.DriveMode.Highway;

		if (isOnHighWay)
		{
			HighwayTraficControler.instance.SetTraficEnableState(false, true);
		}

		if (policeMissionType == PoliceMissionType.CarStealing || policeMissionType == PoliceMissionType.CriminalsCatch)
		{
			Transform cutSceneRaidPoint = HighwayController.instance.GetClosestPoliceRaidPoint(CriminalsAutopilot.instance.transform.position);
			policeCutsceneController.SetRaidBlockerPosition(cutSceneRaidPoint);
		}
		yield return policeCutsceneController.PlayFinishCutScene(policeMissionType, delay);

		if (isOnHighWay)
		{
			HighwayTraficControler.instance.SetTraficEnableState(true, false);
		}

		OnPoliceFinalCutsceneFinished();
	}

	/// <summary>
	/// Stops if the mission has ended during the cutscene. Every sub-mission starts with the same
	/// patrol step. Money gathering also resets its bag count here.
	/// </summary>
	public void OnPoliceStartCutsceneFinished()
	{
		if (mission == Mission.None)
		{
			return;
		}
		CarController.instance.InitCar(CarController.CarType.Police);
		Debug.Log("police mission: " + policeMissionType);

		StartCatchACriminalMission();

		if (policeMissionType == PoliceMissionType.MoneyGathering)
		{
			currentlyGatheredMoneyBags = 0;
		}
	}

	/// <summary>
	/// Shows the operator talking three times for 2.2 s each. `Random.Range(1, 3)` with integers
	/// returns 1 or 2, choosing one of two talk animations. It ends with a short talk, an idle
	/// pose, and hides after 3 seconds.
	/// </summary>
	IEnumerator PoliceOperatorCutsceneCoroutine()
	{
		operatorCutscene.gameObject.SetActive(true);
		operatorCutscene.Skeleton.SetSkin("PoliceOperator");

		for (int i = 0; i < 3; i++)
		{
			operatorCutscene.AnimationState.SetAnimation(0, "Talk" + Random.Range(1, 3), true);
			yield return new WaitForSeconds(2.2f);
		}
		operatorCutscene.AnimationState.SetAnimation(0, "Talk" + Random.Range(1, 3), true);
		yield return new WaitForSeconds(0.8f);
		operatorCutscene.AnimationState.SetAnimation(0, "Idle", false);
		yield return new WaitForSeconds(3);
		operatorCutscene.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sends the car to a random stop road. Arriving there turns the prepare step into searching,
	/// and the next arrival starts the chase.
	/// </summary>
	private void StartCatchACriminalMission()
	{
		navigationController.SetNewDestinationPoint(navigationController.GetRandomRoadToStop());
		state = State.PoliceCatchACriminalPrepare;
		carController.TurnOnPoliceSirenLight();
		Game.AudioHandler.PlayPolicePatrollingMusic();

		// The integer `Random.Range(0, 2)` returns 0 or 1, choosing one of the two opening lines
		// with equal odds.
		int randomInt = Random.Range(0, 2);
		OperatorsPhrasesSequence operatorStartMissionSequenceSpeech = randomInt == 0 ? policeOperatorStartMissionOperatorsSequenceSpeech1 : policeOperatorStartMissionOperatorsSequenceSpeech2;
		_operator.PlayOperatorsSequenceSpeech(OperatorSkin.Police, operatorStartMissionSequenceSpeech, () => { }, true, true, 0.7f);

	}

	/// <summary>
	/// Makes the criminals' car visible at the start road's position.
	/// </summary>
	public void LaunchACriminal(RoadCoordinates startPosition, RoadCoordinates nextMovingRoad)
	{
		criminalsCar.gameObject.SetActive(true);
		criminalsCar.gameObject.transform.position = navigationController[startPosition].transform.position;
	}

	/// <summary>
	/// Starts the chase. It gives the player a fresh random target and starts the criminals'
	/// navigation from the player's current road and direction. It cuts off any current speech, and
	/// after the alert line it loops "hurry" lines for as long as `IsPersecutionContinues` holds.
	/// </summary>
	private void StartChasing()
	{
		Game.AudioHandler.PlayHighwayMusic();
		state = State.PoliceCatchACriminalChasing;
		navigationController.SetNewDestinationPoint(navigationController.GetRandomRoadToStop());
		criminalsCar.EnableNavigation(carController.currentRoad, carController.nextDirection);

		_operator.StopSpeech(true);
		_operator.PlayOperatorsSequenceSpeech(OperatorSkin.None, foundRobberSpeech, () => _operator.PlayRandomSpeechInLoop(IsPersecutionContinues, policeHurryingSpeechesInfinite, 10, 16, 0), true, false, 0.7f);

		uiManager.ActivateProgressBar();
	}

	/// <summary>
	/// True while police is running and the chase is in the city or on the highway. It is the stop
	/// condition for the chase speech loop.
	/// </summary>
	bool IsPersecutionContinues()
	{
		return CurrentMission == Mission.Police && (CurrentState == State.PoliceCatchACriminalChasing || CurrentState == State.PoliceCatchACriminalHighwayCatching);
	}

	private void StartHighwayCriminalsCatching()
	{
		state = State.PoliceCatchACriminalHighwayCatching;
		Debug.Log("HIGHWAY CATCHING");
	}

	/// <summary>
	/// Police arrival handler. The sequence runs prepare, then searching, then chasing. A further
	/// arrival during a car or criminals chase means the highway entrance was reached, which starts
	/// highway catching. During money gathering, an arrival clears the active target and routes the
	/// car to the next bag.
	/// </summary>
	private void OnDestinationReachedPolice()
	{
		Debug.Log("dest riched police. state: " + state);

		if (state == State.PoliceCatchACriminalPrepare)
		{
			state = State.PoliceCatchACriminalSearching;
		}
		else if (state == State.PoliceCatchACriminalSearching)
		{
			StartChasing();
		}
		else if (state == State.PoliceCatchACriminalChasing && (policeMissionType == PoliceMissionType.CriminalsCatch || policeMissionType == PoliceMissionType.CarStealing))
		{
			HighwayController.instance.OnHighwayReached();
			StartHighwayCriminalsCatching();
		}
		else if (state == State.PoliceGatheringMoneyBags)
		{
			Debug.Log("Destination reached money gather");
			moneyGatherHasActiveDestination = false;
			NavigateToNextClosestBag();
		}
	}

	/// <summary>
	/// Ends the police mission at once (mission and state set to `None`). It then removes the
	/// criminals' car, siren, capture zone and route.
	/// </summary>
	public void BreakPoliceMission()
	{
		Debug.Log("Break police mission");
		uiManager.EnableFailedMissionWindow(Mission.Police);
		uiManager.HideTimerPanel();

		_operator.PlayOperatorsSequenceSpeech(OperatorSkin.None, policeMissionFailedSpeech, null, true, false, 0.7f);

		mission = Mission.None;
		state = State.None;
		criminalsCar.DisableCar();
		carController.StopPoliceSiren();
		carController.DisableCriminalsCaptureZone();
		navigationController.StopNavigation();
	}

	public void OnCriminalsCatchedPanelClosed()
	{
		FinishMission();
	}

	/// <summary>
	/// Sets the mission to `None` right away so the mission's callbacks stop. The criminals' car is
	/// cleaned up after 2 seconds, while the finish cutscene starts with a 1-second delay.
	/// </summary>
	public void OnCriminalsCatched()
	{
		_operator.StopSpeech(false);
		mission = Mission.None;
		CriminalsAutopilot.instance.OnCatched();
		CarController.instance.OnCriminalCatched();
		uiManager.DisableProgressBar();
		StartCoroutine(Waiter(2, () =>
		{
			Game.AudioHandler.StopPoliceSiren();
			Game.AudioHandler.PlayDeffaultSounds();
			criminalsCar.DisableCar();
		}));
		StartCoroutine(PlayPoliceFinishCutScene(policeMissionType, 1f));

	}

	/// <summary>
	/// Runs after the finish cutscene. It restores the HUD, shows the completion panel, records
	/// police as completed and spawns reward coins in front of the car.
	/// </summary>
	public void OnPoliceFinalCutsceneFinished()
    {
		navigationController.StopNavigation();
		uiManager.ShowSpeedometer();
		uiManager.ShowCoinsPanel();
		uiManager.HideTimerPanel();
		uiManager.ShowMissionCompletePanel(Mission.Police);
		carController.DisableCriminalsCaptureZone();
		if (!GameSettings.IsPoliceMissionCompleted)
		{
			GameSettings.IsPoliceMissionCompleted = true;
		}
		coinsManager.GenerateCoinsInFrontOfCar();
	}

	#region Money bags gathering
	/// <summary>
	/// Resets the bag count when the criminals begin dropping bags and shows the counter at 0 of
	/// the total.
	/// </summary>
	public void OnCriminalsStartedBagsThrowing()
	{
		currentlyGatheredMoneyBags = 0;
		uiManager.ShowMoneyBagsGatheringPanel(currentlyGatheredMoneyBags, totalMoneyBagsAmount);

		_operator.PlayOperatorsSequenceSpeech(OperatorSkin.None, policeMoneyGatheringOperatorsSequenceSpeech, null, true, false, 0.7f);
	}

	/// <summary>
	/// Switches to gathering and spawns only the bags still missing. For example, with 10 needed
	/// and 3 already picked, it spawns 7. The bag roads are read from the active objects in the
	/// "MoneyBag" pool, then the car is routed to the nearest one.
	/// </summary>
	public void OnCriminalsEscapedMoneyGathering()
	{
		state = State.PoliceGatheringMoneyBags;
		criminalsCar.DisableCar();
		carController.StopPoliceSiren();
		navigationController.StopNavigation();
		moneyGatherHasActiveDestination = false;

		uiManager.ShowMoneyBagsGatheringPanel(currentlyGatheredMoneyBags, totalMoneyBagsAmount);
		uiManager.DisableProgressBar();
		spawnController.GenerateCityMoneyBags(totalMoneyBagsAmount - currentlyGatheredMoneyBags);

		//get money bag roads
		foreach (GameObject bagObj in PoolManager.GetPoolByName("MoneyBag").pooledObjects)
		{
			if (bagObj.activeSelf)
			{
				moneyBagsList.Add(bagObj.GetComponent<MoneyBag>().roadReference);
			}
		}

		NavigateToNextClosestBag();
	}

	/// <summary>
	/// Sorts the bag roads by distance to the car. If the nearest bag is on the car's own road and
	/// others remain, it targets the second nearest. If only one bag is left, it waits until the
	/// car leaves that bag's road before targeting it, so it never targets the road the car is
	/// already on.
	/// </summary>
	private void NavigateToNextClosestBag()
	{
		Debug.Log("navigate to next point");
		if (moneyBagsList.Count > 0 && !moneyGatherHasActiveDestination)
		{
			moneyBagsList.Sort(
				delegate (Road x, Road y)
				{
					return Vector3.Distance(carController.transformRef.position, x.transform.position)
						.CompareTo(Vector3.Distance(carController.transformRef.position, y.transform.position));
				}
			);

			if (moneyBagsList[0].coordinates != carController.currentRoad.coordinates || moneyBagsList.Count == 1)
			{
				Debug.Log("set new point 0");
				if (moneyBagsList.Count != 1)
				{
					navigationController.SetNewDestinationPoint(moneyBagsList[0].coordinates);
				}
				else
				{
					StartCoroutine(ResetNavigationPoint(moneyBagsList[0].coordinates));
				}
			}
			else
			{
				Debug.Log("set new point 1");
				navigationController.SetNewDestinationPoint(moneyBagsList[1].coordinates);
			}

			moneyGatherHasActiveDestination = true;
		}
	}

	/// <summary>
	/// Polls every 0.2 s until the car is off the given road, then makes that road the navigation
	/// target.
	/// </summary>
	IEnumerator ResetNavigationPoint(RoadCoordinates destinatinRoad)
	{

		while (carController.currentRoad.coordinates == destinatinRoad)
		{
			yield return new WaitForSeconds(0.2f);
		}
		navigationController.SetNewDestinationPoint(destinatinRoad);
	}

	/// <summary>
	/// Only removes and re-routes while gathering, but the count rises in any state, so bags picked
	/// during the chase also count. When the count reaches the total, the remaining bags are
	/// cleared. After the pickup animation's callback, the finish cutscene starts 0.5 s later.
	/// `isAllBagsGathered` is captured before the callback runs.
	/// </summary>
	public void OnMoneyBagPicked(Road roadWithBag)
	{
		if (state == State.PoliceGatheringMoneyBags)
		{
			moneyBagsList.Remove(roadWithBag);
			moneyGatherHasActiveDestination = false;
			NavigateToNextClosestBag();
		}

		Game.AudioHandler.PlayMoneyBagPicked();
		currentlyGatheredMoneyBags++;
		bool isAllBagsGathered = currentlyGatheredMoneyBags >= totalMoneyBagsAmount;

		if (isAllBagsGathered)
		{
			moneyBagsList.Clear();
			spawnController.RemoveAllMoneyBags();
		}

		uiManager.GeneratePickedByCarMoneyBag(() =>
		{
			uiManager.UpdateMoneyBagsGatheringPanel(currentlyGatheredMoneyBags, totalMoneyBagsAmount);
			if (isAllBagsGathered)
			{
				StartCoroutine(Waiter(0.5f, () => {
					Game.AudioHandler.StopPoliceSiren();
					Game.AudioHandler.PlayDeffaultSounds();
					criminalsCar.DisableCar();
					uiManager.HideMoneyBagsGatheringPanel();
					StartCoroutine(PlayPoliceFinishCutScene(policeMissionType));
				}));
			}
		});
	}
	#endregion
	#endregion
	#region FireFight mission
	public void MakeAvalableFireFightMission()
	{
		fireFightPanel.OnMissionAvailable();
	}

	public void DisableFireFightMission()
	{
		fireFightPanel.OnMissionDisabled();
	}

	/// <summary>
	/// Starts barrel gathering. The operator's looping "hurry" lines play while gathering and while
	/// the count is still below needed minus one.
	/// </summary>
	private void StartFireFightMission()
	{

		mission = Mission.FireFight;

		StartWaterGathering();
		Game.AudioHandler.StartFireCarSiren();
		_operator.PlayOperatorsSequenceSpeech(OperatorSkin.FireRescue, firerescueOperatorStartMissionOperatorsSequenceSpeech, () => _operator.PlayRandomSpeechInLoop(() => state == State.FireFightGatheringWater && currentGatheredWaterBarrels < neededWaterBarrelsAmount - 1, firerescueHurryingSpeechesInfinite, 15, 20, 5), true, true, 0.7f);
	}

	private void StartWaterGathering()
	{
		state = State.FireFightGatheringWater;
		currentGatheredWaterBarrels = 0;

		uiManager.ShowWaterGatheringPanel();
		spawnController.GenerateWaterBarrels();
	}

	/// <summary>
	/// Ignored outside gathering. Progress is shown as a fraction, so 6 of 15 displays 0.4.
	/// Reaching the target removes the remaining barrels and moves on to the fire.
	/// </summary>
	public void OnWaterBarrelPicked()
	{
		if (state != State.FireFightGatheringWater)
		{
			return;
		}
		currentGatheredWaterBarrels++;
		uiManager.UpdateWaterGatheringPanel((float)currentGatheredWaterBarrels / neededWaterBarrelsAmount);
		Game.AudioHandler.PlayBarelPicked();

		if (currentGatheredWaterBarrels >= neededWaterBarrelsAmount)
		{
			spawnController.RemoveAllWaterBarrels();
			StartMoveToFire();
		}
	}

	/// <summary>
	/// Lets the fire controller pick the burning house, then points and navigates to its road. The
	/// "hurry" lines repeat while the car is still more than 100 units from the house.
	/// </summary>
	public void StartMoveToFire()
	{
		state = State.FireFightMovingToFire;
		fireMissionController.InitHouseWithFire();

		fireFightDestinationPointer.SetActive(true);
		fireFightDestinationPointer.transform.position = fireMissionController.CurrentHouseWithFire.houseRoad.transform.position;

		navigationController.SetNewDestinationPoint(fireMissionController.CurrentHouseWithFire.houseRoad.coordinates);

		_operator.PlayOperatorsSequenceSpeech(OperatorSkin.None, navigationActivationOperatorsSequenceSpeech, () => _operator.PlayRandomSpeechInLoop(() => state == State.FireFightMovingToFire && fireMissionController.CurrentHouseWithFire != null && Vector3.Distance(fireMissionController.CurrentHouseWithFire.transform.position, carController.transformRef.position) > 100, firerescueHurryingSpeechesInfinite, 10, 15, 10), true, false, 0.7f);
	}

	/// <summary>
	/// Hands control to the fire controller. Touch input, other characters and the HUD are switched
	/// off until it reports back through `OnFireMissionFinished`.
	/// </summary>
	public void OnHouseWithFireReached()
	{
		state = State.FireFightFireExtinguishing;

		fireFightDestinationPointer.SetActive(false);

		TouchController.Active = false;
		charactersController.DisableCharacters();
		uiManager.HideCoinsPanel();
		uiManager.HideSpeedometer();

		fireMissionController.StartFireExtinguishing();
		_operator.PlayOperatorsSequenceSpeech(OperatorSkin.None, firerescuePersonsRescueOperatorsSequenceSpeech, null, true, false, 0.7f);
	}

	/// <summary>
	/// Re-enables characters, then shows either the reward and completion panel (marking fire fight
	/// completed) or the failure window.
	/// </summary>
	public void OnFireMissionFinished(bool isFinishedSuccessful)
	{
		charactersController.EnableCharacters();

		if (isFinishedSuccessful)
		{
			coinsManager.GenerateCoinsInFrontOfCar();
			uiManager.ShowMissionCompletePanel(Mission.FireFight);
			if (!GameSettings.IsFireFightMissionCompleted)
			{
				GameSettings.IsFireFightMissionCompleted = true;
			}
		}
		else
		{
			uiManager.EnableFailedMissionWindow(Mission.FireFight);
		}
	}
    #endregion
    #region Delayers

	/// <summary>
	/// Waits the given seconds, then runs the action if one was given; a null action is simply
	/// skipped.
	/// </summary>
	IEnumerator Waiter(float timeToWait, Action OnWaitEnd)
	{
		yield return new WaitForSeconds(timeToWait);
		OnWaitEnd?.Invoke();
	}

	#endregion
	/// <summary>
	/// Mission sub-steps. Each name starts with the mission it belongs to, and `None` means idle.
	/// </summary>
	public enum State
	{
		None,
		FireFightGatheringWater,
		FireFightMovingToFire,
		FireFightFireExtinguishing,
		PoliceCatchACriminalPrepare,
		PoliceCatchACriminalSearching,
		PoliceCatchACriminalChasing,
		PoliceCatchACriminalHighwayCatching,
		PoliceGatheringMoneyBags,
		TaxiMovingToStartCity,
		TaxiMovingToStartHighway,
		TaxiMovingToFinishCity,
		TaxiMovingToFinishHighway,
	}

	public enum PoliceMissionType
	{
		CriminalsCatch,
		CarStealing,
		MoneyGathering,
	}

	#region Operators

	private OperatorsPhrasesSequence navigationActivationOperatorsSequenceSpeech;

	private float timeSinceLastHurryingSpeech;
	private float deltaBetweenHurryingSpeech;

	private OperatorsPhrasesSequence firerescueOperatorStartMissionOperatorsSequenceSpeech;
	private OperatorsPhrasesSequence firerescueHurryingSpeechesInfinite;
	private OperatorsPhrasesSequence firerescuePersonsRescueOperatorsSequenceSpeech;
	private OperatorsPhrasesSequence firerescueFireExtinguishingOperatorsSequenceSpeech;
	private OperatorsPhrasesSequence firerescueDriverWrongTurnOperatorsSequenceSpeech;
	private OperatorsPhrasesSequence firerescueDriverMissionWinOperatorsSequenceSpeech;
	private RandomList<OperatorsPhrasesSequence> firerescueDriverMissionFailSpeeches;

	private OperatorsPhrasesSequence newTaxiMissionStartingSpeech;
	private OperatorsPhrasesSequence taxiMissionSpeechesInfinite;
	private OperatorsPhrasesSequence taxiDriverWrongTurnOperatorsSequenceSpeech;

	private OperatorsPhrasesSequence policeOperatorStartMissionOperatorsSequenceSpeech1;
	private OperatorsPhrasesSequence policeOperatorStartMissionOperatorsSequenceSpeech2;
	private OperatorsPhrasesSequence foundRobberSpeech;
	private OperatorsPhrasesSequence policeHurryingSpeechesInfinite;
	private OperatorsPhrasesSequence policeMissionFailedSpeech;
	private OperatorsPhrasesSequence policeMoneyGatheringOperatorsSequenceSpeech;

	private static Action gs;

	/// <summary>
	/// Builds every operator phrase sequence from phrase IDs, with an optional number passed to
	/// some phrases. It then subscribes three fire controller events to operator lines. Called once
	/// from `Start`; calling it again would add the handlers again.
	/// </summary>
	private void InitOperatorsPhrases()
	{
		firerescueOperatorStartMissionOperatorsSequenceSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
				new OperatorsPhrase("hp-18", .1f),
				new OperatorsPhrase("hp-19", 1),
			}
		);
		firerescueHurryingSpeechesInfinite = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
				new OperatorsPhrase("hp-20"),
				new OperatorsPhrase("hp-21"),
				new OperatorsPhrase("hp-22"),
			}
		);
		firerescuePersonsRescueOperatorsSequenceSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
				new OperatorsPhrase("hp-25", .1f),
				new OperatorsPhrase("hp-26"),
			}
		);
		firerescueFireExtinguishingOperatorsSequenceSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
				new OperatorsPhrase("hp-27", 0.2f),
				new OperatorsPhrase("hp-28"),
			}
		);
		firerescueDriverWrongTurnOperatorsSequenceSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
				new OperatorsPhrase("hp-6"),
				new OperatorsPhrase("hp-8"),
				new OperatorsPhrase("hp-23"),
			}
		);
		firerescueDriverMissionWinOperatorsSequenceSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
				new OperatorsPhrase("hp-24"),
			}
		);
		// Three alternative sequences for the fire-failure line. `Get()` supplies one of them each
		// time the failure event fires.
		firerescueDriverMissionFailSpeeches = new RandomList<OperatorsPhrasesSequence>(
			new List<OperatorsPhrasesSequence>
			{
				new OperatorsPhrasesSequence
				(
					new List<OperatorsPhrase>
					{
						new OperatorsPhrase("uv-hp-67"),
						new OperatorsPhrase("uv-hp-45"),
					}
				),
				new OperatorsPhrasesSequence
				(
					new List<OperatorsPhrase>
					{
						new OperatorsPhrase("uv-hp-67"),
						new OperatorsPhrase("uv-hp-60"),
					}
				),
				new OperatorsPhrasesSequence
				(
					new List<OperatorsPhrase>
					{
						new OperatorsPhrase("uv-hp-67"),
						new OperatorsPhrase("uv-hp-61"),
					}
				),
			}
		);
		navigationActivationOperatorsSequenceSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
			new OperatorsPhrase("hp-2"),
			}
		);
		newTaxiMissionStartingSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
				new OperatorsPhrase("hp-1", 0.1f),
				new OperatorsPhrase("hp-2", 0.2f),
			}
		);
		taxiDriverWrongTurnOperatorsSequenceSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
			new OperatorsPhrase("hp-6"),
			new OperatorsPhrase("hp-7"),
			new OperatorsPhrase("hp-8"),
			}
		);
		taxiMissionSpeechesInfinite = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
			new OperatorsPhrase("hp-3"),
			new OperatorsPhrase("hp-4"),
			new OperatorsPhrase("hp-5"),
			}
		);
		policeOperatorStartMissionOperatorsSequenceSpeech1 = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
				new OperatorsPhrase("hp-9", .1f),
				new OperatorsPhrase("hp-11", 1),
			}
		);
		policeOperatorStartMissionOperatorsSequenceSpeech2 = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
				new OperatorsPhrase("hp-9", .1f),
				new OperatorsPhrase("hp-12", 1),
			}
		);
		foundRobberSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
			new OperatorsPhrase("hp-13"),
			}
		);
		policeHurryingSpeechesInfinite = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
			new OperatorsPhrase("hp-14"),
			new OperatorsPhrase("hp-15"),
			new OperatorsPhrase("hp-16"),
			new OperatorsPhrase("hp-17"),
			}
		);
		policeMissionFailedSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
			new OperatorsPhrase("hp-40"),
			}
		);

		policeMoneyGatheringOperatorsSequenceSpeech = new OperatorsPhrasesSequence
		(
			new List<OperatorsPhrase>
			{
			new OperatorsPhrase("hp-29"),
			}
		);

		// These handlers stay attached for the component's lifetime, so every fire mission uses
		// them.
		fireMissionController.OnAllAnimalsSaved += ()=>{ _operator.PlayOperatorsSequenceSpeech(OperatorSkin.None, firerescueFireExtinguishingOperatorsSequenceSpeech, null, true, false, 0.7f); };
		fireMissionController.OnMissionSuccesful += () => { _operator.PlayOperatorsSequenceSpeech(OperatorSkin.None, firerescueDriverMissionWinOperatorsSequenceSpeech, null, true, false, 0.7f); };
		fireMissionController.OnMissionFailed += () => { _operator.PlayOperatorsSequenceSpeech(OperatorSkin.None, firerescueDriverMissionFailSpeeches.Get(), null, true, false, 0.7f); };
	}
	#endregion
}
