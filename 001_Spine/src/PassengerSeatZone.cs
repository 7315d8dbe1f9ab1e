using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stop on the highway: while its trigger is on, the player's car entering it takes the
/// passenger standing at passengerSpot (or drops one there) and reaches its destination.
/// </summary>
public class PassengerSeatZone : MonoBehaviour
{
	private static readonly List<PassengerSeatZone> zones = new List<PassengerSeatZone>();

	public Transform passengerSpot;

	private Collider zoneCollider;
	private bool takeAPassenger;

	private void Awake()
	{
		zoneCollider = GetComponent<Collider>();
		zoneCollider.enabled = false;
		zones.Add(this);
	}

	private void OnDestroy()
	{
		zones.Remove(this);
	}

	public static void DisableAllZones()
	{
		foreach (PassengerSeatZone zone in zones)
		{
			if (zone != null)
				zone.zoneCollider.enabled = false;
		}
	}

	public void Activate(bool takeAPassanger)
	{
		takeAPassenger = takeAPassanger;
		zoneCollider.enabled = true;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!zoneCollider.enabled || other.GetComponentInParent<CarController>() == null)
			return;
		zoneCollider.enabled = false;
		MissionsController.instance.OnDestinationReached();
		CarController.instance.SeatAPassenger(takeAPassenger);
	}
}
