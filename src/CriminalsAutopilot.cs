using System.Collections;
using OBTAVEL;
using UnityEngine;

/// <summary>
/// The criminals' car of the police mission. It waits, parked on a random road, for the police
/// car; then it flees through the city, away from the police car, while a chase timer runs. Car
/// thieves and robbers are caught on the highway; bank robbers throw money bags and escape.
/// </summary>
public class CriminalsAutopilot : MonoBehaviour
{
	public static CriminalsAutopilot instance;

	[SerializeField] private float citySpeed = 20f;
	[SerializeField] private float highwaySpeed = 15f;
	/// <summary>
	/// How far ahead of the police car the criminals appear on the highway.
	/// </summary>
	[SerializeField] private float highwayLead = 40f;
	/// <summary>
	/// Seconds to catch the criminals before the mission fails.
	/// </summary>
	[SerializeField] private int chaseTime = 60;
	/// <summary>
	/// The distance shown as the full progress bar.
	/// </summary>
	[SerializeField] private float maxTrackedDistance = 100f;
	[SerializeField] private float bagsThrowingDelay = 5f;
	[SerializeField] private int bagsToThrow = 5;

	/// <summary>
	/// Distance to the police car as 0 (touching) .. 1 (maxTrackedDistance or more); -1 while not
	/// chasing.
	/// </summary>
	[HideInInspector] public float distanceToPlayerState = -1;

	private MissionsController.PoliceMissionType missionType;
	private Coroutine waitingForSearch;
	private Road currentRoad;
	private Road nextRoad;
	private Direction movingDirection;
	private bool isDriving;
	private bool isOnHighway;
	private bool isThrowingBags;
	private int bagsThrown;
	private float chaseTimePassed;

	/// <summary>
	/// Hides the car for a new mission; it is parked once the police car starts searching.
	/// </summary>
	public void InitializeCar(MissionsController.PoliceMissionType policeMissionType)
	{
		// Set here, not in Awake: the car may be inactive until it is parked.
		instance = this;
		missionType = policeMissionType;
		DisableCar();
		// Run by the kept runner: this car is inactive until it is parked.
		waitingForSearch = CoroutineHandler.Start(WaitForSearching());
	}

	private IEnumerator WaitForSearching()
	{
		while (MissionsController.CurrentMission == Mission.Police)
		{
			if (MissionsController.CurrentState == MissionsController.State.PoliceCatchACriminalSearching)
			{
				waitingForSearch = null;
				Park();
				yield break;
			}
			yield return null;
		}
		waitingForSearch = null;
	}

	/// <summary>
	/// Parks on a random road other than the police car's, facing an open way, and leads the
	/// navigation there.
	/// </summary>
	private void Park()
	{
		NavigationController navigation = NavigationController.instance;
		Road road;
		do
		{
			road = navigation[navigation.GetRandomRoadToStop()];
		} while (road == CarController.instance.currentRoad);

		Direction facing = navigation.GetWayOn(road, Direction.N);
		MissionsController.instance.LaunchACriminal(road.coordinates, NavigationController.GetNextRoad(road.coordinates, facing));
		transform.eulerAngles = new Vector3(0, CarController.GetAngle(facing), 0);
		navigation.SetNewDestinationPoint(road.coordinates);
	}

	/// <summary>
	/// The police car has come: the criminals start one road on from its road, fleeing, and the
	/// chase timer starts.
	/// </summary>
	public void EnableNavigation(Road policeCarRoad, Direction policeCarDirection)
	{
		currentRoad = policeCarRoad;
		movingDirection = policeCarDirection;
		nextRoad = null;
		if (ChooseNextRoad())
		{
			transform.position = nextRoad.transform.position.SetY(transform.position.y);
			currentRoad = nextRoad;
			nextRoad = null;
		}

		isDriving = true;
		isOnHighway = false;
		isThrowingBags = false;
		bagsThrown = 0;
		chaseTimePassed = 0;
		UIManager.instance.ShowTimerPanel();
	}

	private void Update()
	{
		if (!isDriving)
			return;

		CarController car = CarController.instance;
		float dt = Time.deltaTime;
		if (isOnHighway)
		{
			transform.position += transform.forward * highwaySpeed * dt;
		}
		else if (MissionsController.CurrentState == MissionsController.State.PoliceCatchACriminalHighwayCatching && car.CurrentDriveMode == CarController.DriveMode.Highway)
		{
			// The criminals got onto the highway ahead of the police car.
			isOnHighway = true;
			transform.rotation = car.transformRef.rotation;
			transform.position = car.transformRef.position + car.transformRef.forward * highwayLead;
		}
		else
		{
			DriveInCity(citySpeed * dt);
		}
		if (!isDriving)
			return;

		distanceToPlayerState = Mathf.Clamp01(Vector3.Distance(transform.position, car.transformRef.position) / maxTrackedDistance);

		if (missionType == MissionsController.PoliceMissionType.MoneyGathering && !isThrowingBags && chaseTimePassed >= bagsThrowingDelay)
		{
			isThrowingBags = true;
			MissionsController.instance.OnCriminalsStartedBagsThrowing();
		}

		UpdateChaseTimer(dt);
	}

	private void UpdateChaseTimer(float dt)
	{
		chaseTimePassed += dt;
		int secondsLeft = Mathf.CeilToInt(chaseTime - chaseTimePassed);
		if (secondsLeft <= 0)
		{
			isDriving = false;
			MissionsController.instance.BreakPoliceMission();
		}
		else
		{
			UIManager.instance.UpdateTimerPanel(secondsLeft);
		}
	}

	/// <summary>
	/// Road centre to road centre, like the police car.
	/// </summary>
	private void DriveInCity(float distance)
	{
		while (distance > 0 && isDriving)
		{
			if (nextRoad == null && !ChooseNextRoad())
				return;
			if (NavigationController.MoveToRoad(transform, nextRoad, ref distance))
			{
				currentRoad = nextRoad;
				nextRoad = null;
				OnRoadReached();
			}
		}
	}

	/// <summary>
	/// Fleeing: at a crossroad the open way whose next road lies farthest from the police car,
	/// elsewhere straight on, else any open way; back only at a dead end.
	/// </summary>
	private bool ChooseNextRoad()
	{
		NavigationController navigation = NavigationController.instance;
		Direction direction = navigation.GetWayOn(currentRoad, movingDirection, currentRoad.isCrossRoad ? GetWayAwayFromPolice() : Direction.None);
		if (direction == Direction.None)
			return false;

		movingDirection = direction;
		transform.eulerAngles = new Vector3(0, CarController.GetAngle(direction), 0);
		nextRoad = navigation[NavigationController.GetNextRoad(currentRoad.coordinates, direction)];
		return true;
	}

	private Direction GetWayAwayFromPolice()
	{
		NavigationController navigation = NavigationController.instance;
		Vector3 policePosition = CarController.instance.transformRef.position;
		Direction away = Direction.None;
		float farthest = -1;
		foreach (Direction direction in NavigationController.directions)
		{
			if (direction == CarController.GetOppositeDirection(movingDirection) || !navigation.IsOpen(currentRoad, direction))
				continue;
			float distance = Vector3.Distance(navigation[NavigationController.GetNextRoad(currentRoad.coordinates, direction)].transform.position, policePosition);
			if (distance > farthest)
			{
				farthest = distance;
				away = direction;
			}
		}
		return away;
	}

	/// <summary>
	/// Bank robbers drop a bag on each road they reach; after the last one they escape.
	/// </summary>
	private void OnRoadReached()
	{
		if (!isThrowingBags || bagsThrown >= bagsToThrow)
			return;

		SpawnController.instance.PlaceMoneyBag(currentRoad);
		bagsThrown++;
		if (bagsThrown == bagsToThrow)
		{
			isDriving = false;
			MissionsController.instance.OnCriminalsEscapedMoneyGathering();
		}
	}

	/// <summary>
	/// Caught: the car stops where it is for the arrest scene.
	/// </summary>
	public void OnCatched()
	{
		isDriving = false;
		distanceToPlayerState = -1;
	}

	public void DisableCar()
	{
		if (waitingForSearch != null)
		{
			CoroutineHandler.Stop(waitingForSearch);
			waitingForSearch = null;
		}
		isDriving = false;
		isOnHighway = false;
		distanceToPlayerState = -1;
		gameObject.SetActive(false);
	}
}
