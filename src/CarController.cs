using OBTAVEL;
using Tutorial;
using UnityEngine;

/// <summary>
/// The player's car. Holding the touch speeds it up, releasing slows it down. In the city it
/// drives from road centre to road centre and chooses its way at each road; on the highway it
/// drives straight ahead.
/// </summary>
public class CarController : MonoBehaviour
{
	public enum State
	{
		MovingCity,
		MovingHighway,
	}

	public enum DriveMode
	{
		City,
		Highway,
		Open,
	}

	public enum CarType
	{
		Taxi,
		Police,
		FireFight,
	}

	public static CarController instance;

	[Header("Settings")]
	[SerializeField] private float maxSpeed = 20f;
	[SerializeField] private float acceleration = 0.8f;
	[SerializeField] private float deceleration = 1.2f;
	[SerializeField] private float gasStationBoost = 0.5f;
	[SerializeField] private float gasStationBoostTime = 3f;
	[SerializeField] private float obstacleSlowdown = 0.3f;
	[SerializeField] private float criminalsCaptureDistance = 4f;

	[Header("References")]
	public Animator animator;
	[SerializeField] private CameraTarget cameraTarget;
	[SerializeField] private GameObject taxiModel;
	[SerializeField] private GameObject policeModel;
	[SerializeField] private GameObject fireFightModel;
	[SerializeField] private GameObject policeSirenLight;

	[HideInInspector] public Transform transformRef;

	/// <summary>
	/// Set by the scene as the starting road and heading; afterwards the road the car last
	/// reached and the way it drives.
	/// </summary>
	public Road currentRoad;
	public Direction movingDirection = Direction.N;
	/// <summary>
	/// The road axis the car keeps to: x while driving north or south, z while driving east or west.
	/// </summary>
	public float roadConstantValue;
	/// <summary>
	/// Speed as a part of the top speed, from 0 to 1 plus the current boost.
	/// </summary>
	public float movingCoef;
	public State state;

	private Road nextRoad;
	/// <summary>
	/// The last swipe, kept as left or right until a crossroad turns it into a direction.
	/// </summary>
	private TutorialController.TurnDirection? turnRequest;
	private float boostTimeLeft;
	private float cityHeight;
	private bool criminalsCaptureZoneEnabled;

	public GameObject CarModel { get; private set; }
	public DriveMode CurrentDriveMode { get; private set; }

	/// <summary>
	/// The way the car leaves currentRoad: it turns that way on reaching the road.
	/// </summary>
	public Direction nextDirection { get { return movingDirection; } }

	public float CurrentMaxSpeedBoost { get { return boostTimeLeft > 0 ? gasStationBoost : 0; } }

	/// <summary>
	/// The road the car drives to, or null before it has chosen.
	/// </summary>
	public Road NextRoad
	{
		get { return nextRoad; }
	}

	private void Awake()
	{
		instance = this;
		transformRef = transform;
		cityHeight = transform.position.y;
	}

	private void Start()
	{
		SetModel(CarType.Taxi);
		PlaceInCity(currentRoad, movingDirection);
	}

	private void Update()
	{
		float dt = Time.deltaTime;
		if (boostTimeLeft > 0)
			boostTimeLeft -= dt;

		if (TouchController.IsTouchActive)
			movingCoef = Mathf.MoveTowards(movingCoef, 1 + CurrentMaxSpeedBoost, acceleration * dt);
		else
			movingCoef = Mathf.MoveTowards(movingCoef, 0, deceleration * dt);
		movingCoef = Mathf.Min(movingCoef, 1 + CurrentMaxSpeedBoost);

		float distance = maxSpeed * movingCoef * dt;
		if (CurrentDriveMode == DriveMode.City)
			MoveInCity(distance);
		else
			transformRef.position += transformRef.forward * distance;

		CheckCriminalsCapture();
	}

	#region City driving

	private void MoveInCity(float distance)
	{
		while (distance > 0 && movingCoef > 0 && CurrentDriveMode == DriveMode.City)
		{
			if (nextRoad == null && !ChooseNextRoad())
				return;
			if (NavigationController.MoveToRoad(transformRef, nextRoad, ref distance))
				EnterRoad(nextRoad);
		}
	}

	private void EnterRoad(Road road)
	{
		Road previousRoad = currentRoad;
		currentRoad = road;
		nextRoad = null;

		if (road.isGasStation)
		{
			boostTimeLeft = gasStationBoostTime;
			Game.AudioHandler.PlayCarGasSound();
		}

		NavigationController.instance.OnCarEnteredRoad(road, previousRoad);
		if (CurrentDriveMode == DriveMode.City && nextRoad == null)
			ChooseNextRoad();
	}

	/// <summary>
	/// At a crossroad: the swiped turn if open, else the route's way, else straight, else any
	/// open way. Elsewhere the road's own next road. Back only when nothing else is open.
	/// </summary>
	private bool ChooseNextRoad()
	{
		NavigationController navigation = NavigationController.instance;
		Direction back = GetOppositeDirection(movingDirection);
		Direction preferred;
		if (currentRoad.isCrossRoad)
		{
			Direction turn = turnRequest == null ? Direction.None : turnRequest == TutorialController.TurnDirection.Right ? GetRightDirection(movingDirection) : GetRightDirection(back);
			preferred = navigation.IsOpen(currentRoad, turn) ? turn : navigation.GetNavigationDirection(currentRoad);
			turnRequest = null;
		}
		else
		{
			preferred = NavigationController.GetDirection(currentRoad.coordinates, currentRoad.GetNextOnlyDirection(back, movingDirection));
		}

		Direction direction = navigation.GetWayOn(currentRoad, movingDirection, preferred);
		if (direction == Direction.None)
			return false;

		nextRoad = navigation[NavigationController.GetNextRoad(currentRoad.coordinates, direction)];
		if (direction != movingDirection)
		{
			SetMovingDirection(direction);
			Game.AudioHandler.PlayCarTurnSound();
			cameraTarget.TurnToMoveChange();
		}
		return true;
	}

	private void SetMovingDirection(Direction direction)
	{
		movingDirection = direction;
		transformRef.eulerAngles = new Vector3(0, GetAngle(direction), 0);
		roadConstantValue = direction == Direction.N || direction == Direction.S ? currentRoad.transform.position.x : currentRoad.transform.position.z;
	}

	/// <summary>
	/// A horizontal swipe: the turn is taken at the next crossroad, against the heading there, if
	/// it is open.
	/// </summary>
	public void SetNextTurn(bool right)
	{
		turnRequest = right ? TutorialController.TurnDirection.Right : TutorialController.TurnDirection.Left;
	}

	#endregion

	#region Modes and places

	public void PlaceInCity(Road road, Direction direction)
	{
		CurrentDriveMode = DriveMode.City;
		state = State.MovingCity;
		currentRoad = road;
		nextRoad = null;
		transformRef.position = road.transform.position.SetY(cityHeight);
		SetMovingDirection(direction);
		// A road still closed here is tried again while driving.
		ChooseNextRoad();
	}

	public void PlaceOnHighway(Transform point)
	{
		CurrentDriveMode = DriveMode.Highway;
		state = State.MovingHighway;
		nextRoad = null;
		transformRef.position = point.position;
		transformRef.rotation = point.rotation;
	}

	public void ResetCarHeight()
	{
		transformRef.position = transformRef.position.SetY(cityHeight);
	}

	#endregion

	#region Car type and effects

	public void InitCar(CarType type)
	{
		SetModel(type);
		UIManager.instance.UpdateSpeedometer(type);
		Game.AudioHandler.PlayCarChangingSound();
	}

	private void SetModel(CarType type)
	{
		taxiModel.SetActive(type == CarType.Taxi);
		policeModel.SetActive(type == CarType.Police);
		fireFightModel.SetActive(type == CarType.FireFight);
		CarModel = type == CarType.Taxi ? taxiModel : type == CarType.Police ? policeModel : fireFightModel;
	}

	public void MuteEngine(bool mute)
	{
		AudioController.GetGroup(StreamGroup.FX).Mute(mute);
	}

	/// <summary>
	/// Stops the car, turns the touch off and plays the boarding (or leaving) scene.
	/// </summary>
	public void SeatAPassenger(bool takeAPassanger)
	{
		movingCoef = 0;
		TouchController.Active = false;
		animator.enabled = true;
		TaxiCutsceneController.instance.StartCutscene(takeAPassanger);
	}

	public void DeactivateDriverAnimation()
	{
		animator.enabled = false;
	}

	#endregion

	#region Police

	public void TurnOnPoliceSirenLight()
	{
		policeSirenLight.SetActive(true);
		criminalsCaptureZoneEnabled = true;
		Game.AudioHandler.PlayPoliceSirenLoop();
	}

	public void StopPoliceSiren()
	{
		policeSirenLight.SetActive(false);
		Game.AudioHandler.StopPoliceSiren();
	}

	public void DisableCriminalsCaptureZone()
	{
		criminalsCaptureZoneEnabled = false;
	}

	/// <summary>
	/// While chasing, the criminals' car within the capture distance is caught.
	/// </summary>
	private void CheckCriminalsCapture()
	{
		if (!criminalsCaptureZoneEnabled)
			return;
		MissionsController.State missionState = MissionsController.CurrentState;
		if (missionState != MissionsController.State.PoliceCatchACriminalChasing && missionState != MissionsController.State.PoliceCatchACriminalHighwayCatching)
			return;
		if (Vector3.Distance(CriminalsAutopilot.instance.transform.position, transformRef.position) <= criminalsCaptureDistance)
		{
			criminalsCaptureZoneEnabled = false;
			MissionsController.instance.OnCriminalsCatched();
		}
	}

	public void OnCriminalCatched()
	{
		movingCoef = 0;
		Game.AudioHandler.PlayCarBrakeSound();
	}

	#endregion

	#region Pick-ups

	private void OnTriggerEnter(Collider other)
	{
		IPickable pickable = other.GetComponent<IPickable>();
		if (pickable != null)
			pickable.PickUp(true);

		Obstacle obstacle = other.GetComponentInParent<Obstacle>();
		if (obstacle != null)
		{
			obstacle.DestroyObstacle();
			movingCoef *= obstacleSlowdown;
			Game.AudioHandler.PlayCrashSound();
		}
	}

	#endregion

	#region Directions

	public static Direction GetRightDirection(Direction direction)
	{
		switch (direction)
		{
			case Direction.N: return Direction.E;
			case Direction.E: return Direction.S;
			case Direction.S: return Direction.W;
			case Direction.W: return Direction.N;
			default: return Direction.None;
		}
	}

	public static Direction GetOppositeDirection(Direction direction)
	{
		return GetRightDirection(GetRightDirection(direction));
	}

	/// <summary>
	/// Yaw for a heading: north is +z (0 degrees), east is +x (90).
	/// </summary>
	public static float GetAngle(Direction direction)
	{
		switch (direction)
		{
			case Direction.E: return 90;
			case Direction.S: return 180;
			case Direction.W: return 270;
			default: return 0;
		}
	}

	#endregion
}
