using UnityEngine;

/// <summary>
/// A water barrel for the fire-fight mission. Picked by the car, it flies a drop to the water
/// panel and counts for the mission.
/// </summary>
public class WaterBarrel : MonoBehaviour, IPickable
{
	[HideInInspector]
	public Road roadReference;

	public void PickUp(bool pickedByPlayer)
	{
		if (!pickedByPlayer || !gameObject.activeSelf)
			return;
		gameObject.SetActive(false);
		UIManager.instance.GeneratePickedByCarWaterDrop();
		MissionsController.instance.OnWaterBarrelPicked();
	}
}
