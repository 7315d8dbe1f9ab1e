using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the car onto the highway and back to the city, and places the passenger stops and the
/// police raid points along it.
/// </summary>
public class HighwayController : MonoBehaviour
{
	public static HighwayController instance;

	/// <summary>
	/// The city road the highway's exit leads to; the car comes back there heading east.
	/// </summary>
	private static readonly RoadCoordinates exitRoadCoordinates = new RoadCoordinates(1, 36);

	[SerializeField] private Transform highwayStartPoint;
	[SerializeField] private List<PassengerSeatZone> passengerZones = new List<PassengerSeatZone>();
	[SerializeField] private List<Transform> policeRaidPoints = new List<Transform>();

	/// <summary>
	/// A stop placed while the car was in the city; it opens when the car reaches the highway.
	/// </summary>
	private PassengerSeatZone placedZone;

	private void Awake()
	{
		instance = this;
	}

	public void OnHighwayReached()
	{
		CarController.instance.PlaceOnHighway(highwayStartPoint);
		CameraController.instance.CameraMode = CameraMode.Highway;
		HighwayTraficControler.instance.SetTraficEnableState(true, false);
		Game.AudioHandler.PlayHighwayAmbient();
		// Only the taxi mission that placed the stop opens it: a broken one leaves it placed.
		if (placedZone != null && MissionsController.CurrentMission == Mission.Taxi)
			placedZone.Open();
		placedZone = null;
	}

	/// <summary>
	/// Places a random stop for picking a passenger up and returns where the passenger stands.
	/// </summary>
	public Transform PlacePassenger()
	{
		return PlaceRandomZone(true);
	}

	/// <summary>
	/// Places a random stop for dropping the passenger off and returns its spot.
	/// </summary>
	public Transform PlacePassengerFinish()
	{
		return PlaceRandomZone(false);
	}

	/// <summary>
	/// The stop is live only while the car is on the highway: at once when it is there, else once
	/// it reaches it.
	/// </summary>
	private Transform PlaceRandomZone(bool takeAPassanger)
	{
		PassengerSeatZone zone = passengerZones[Random.Range(0, passengerZones.Count)];
		zone.Place(takeAPassanger);
		if (CarController.instance.CurrentDriveMode == CarController.DriveMode.Highway)
			zone.Open();
		else
			placedZone = zone;
		return zone.passengerSpot;
	}

	public void DelayedLeavingOfHighway()
	{
		CarController.instance.PlaceInCity(NavigationController.instance[exitRoadCoordinates], Direction.E);
		CameraController.instance.CameraMode = CameraMode.City;
		Game.AudioHandler.StopHighwayAmbient();
		MissionsController.instance.OnHighwayLeaved();
	}

	/// <summary>
	/// Once the car is back in the city: no traffic. Open stops stay: a taxi mission may already
	/// wait at one (a broken highway pickup closes its own).
	/// </summary>
	public void ResetHighwayDefaultSettings()
	{
		HighwayTraficControler.instance.SetTraficEnableState(false, true);
	}

	public Transform GetClosestPoliceRaidPoint(Vector3 position)
	{
		Transform closest = null;
		foreach (Transform point in policeRaidPoints)
		{
			if (closest == null || Vector3.Distance(point.position, position) < Vector3.Distance(closest.position, position))
				closest = point;
		}
		return closest;
	}
}
