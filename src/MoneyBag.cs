using UnityEngine;

/// <summary>
/// A money bag thrown by the criminals. Picked by the car, it counts for the police mission.
/// </summary>
public class MoneyBag : MonoBehaviour, IPickable
{
	[HideInInspector]
	public Road roadReference;

	public void PickUp(bool pickedByPlayer)
	{
		if (!pickedByPlayer || !gameObject.activeSelf)
			return;
		gameObject.SetActive(false);
		MissionsController.instance.OnMoneyBagPicked(roadReference);
	}
}
