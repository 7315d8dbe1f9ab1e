using UnityEngine;

/// <summary>
/// A stop on the highway: while its trigger is on, the player's car entering it takes the
/// passenger standing at passengerSpot (or drops one there) and reaches its destination.
/// </summary>
public class PassengerSeatZone : MonoBehaviour
{
	public Transform passengerSpot;

	private Collider zoneCollider;
	private bool takeAPassenger;

	private void Awake()
	{
		zoneCollider = GetComponent<Collider>();
		zoneCollider.enabled = false;
	}

	public static void DisableAllZones()
	{
		foreach (PassengerSeatZone zone in FindObjectsOfType<PassengerSeatZone>())
		{
			zone.zoneCollider.enabled = false;
		}
	}

	/// <summary>
	/// Whether the car entering it takes a passenger or drops one; it does so once opened.
	/// </summary>
	public void Place(bool takeAPassanger)
	{
		takeAPassenger = takeAPassanger;
	}

	public void Open()
	{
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
