using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The fire-fight mission at the house: the rescue, then the player sprays the fire with the hose
/// while holding the pointer, spending the gathered water.
/// </summary>
public class FireMissionController : MonoBehaviour
{
	[SerializeField] private List<HouseWithFire> houses = new List<HouseWithFire>();
	/// <summary>
	/// The water jet, shown while spraying.
	/// </summary>
	[SerializeField] private GameObject hose;

	[Header("Rescue")]
	[SerializeField] private int animalsToRescue = 2;
	[SerializeField] private float ladderTime = 1.5f;
	[SerializeField] private float rescueTime = 2f;

	[Header("Extinguishing, per second (fire and water 0..1)")]
	[SerializeField] private float waterConsumption = 0.1f;
	[SerializeField] private float extinguishSpeed = 0.2f;
	[SerializeField] private float fireGrowSpeed = 0.1f;
	[SerializeField] private float lowWaterLevel = 0.3f;

	public Action OnAllAnimalsSaved;
	public Action OnMissionSuccesful;
	public Action OnMissionFailed;

	public HouseWithFire CurrentHouseWithFire { get; private set; }

	/// <summary>
	/// Sets a random house on fire.
	/// </summary>
	public void InitHouseWithFire()
	{
		CurrentHouseWithFire = houses[Random.Range(0, houses.Count)];
		CurrentHouseWithFire.fire.transform.localScale = Vector3.one;
		CurrentHouseWithFire.fire.SetActive(true);
	}

	public void StartFireExtinguishing()
	{
		StartCoroutine(FireExtinguishing());
	}

	private IEnumerator FireExtinguishing()
	{
		CameraController.instance.CameraMode = CameraMode.FireFight;
		Game.AudioHandler.StopFireCarSiren();
		Game.AudioHandler.StartFireSound();
		Game.AudioHandler.StartScreaming();

		// The rescue: the car moves beside the house, the ladder goes up, each animal comes down.
		Game.AudioHandler.PlayFireCarSideMovingSound();
		yield return new WaitForSeconds(ladderTime);
		Game.AudioHandler.PlayFireRescueLadderMovingSound();
		yield return new WaitForSeconds(ladderTime);
		for (int i = 0; i < animalsToRescue; i++)
		{
			if (i % 2 == 0)
				Game.AudioHandler.PlayRhinoCrySound();
			else
				Game.AudioHandler.PlayPandaLaughtSound();
			Game.AudioHandler.PlayPersonDescentsLadderSound();
			yield return new WaitForSeconds(rescueTime);
		}
		Game.AudioHandler.StopScreaming();
		Game.AudioHandler.PlayHappyEmotion();
		if (OnAllAnimalsSaved != null)
			OnAllAnimalsSaved();

		// The water gathered is what the water slider shows.
		float water = UIManager.instance.waterGatheringSlider.value;
		float fire = 1f;
		bool isSpraying = false;
		bool isLowWaterShown = false;
		while (fire > 0 && water > 0)
		{
			if (Input.GetMouseButton(0) != isSpraying)
			{
				isSpraying = !isSpraying;
				hose.SetActive(isSpraying);
				if (isSpraying)
					Game.AudioHandler.StartHoseSound();
				else
					Game.AudioHandler.StopHoseSound();
			}

			if (isSpraying)
			{
				water = Mathf.Max(0, water - waterConsumption * Time.deltaTime);
				fire = Mathf.Max(0, fire - extinguishSpeed * Time.deltaTime);
				UIManager.instance.UpdateWaterGatheringPanel(water);
				if (!isLowWaterShown && water <= lowWaterLevel)
				{
					isLowWaterShown = true;
					UIManager.instance.ShowLowWaterLevelWarning();
				}
			}
			else
			{
				fire = Mathf.Min(1, fire + fireGrowSpeed * Time.deltaTime);
			}
			CurrentHouseWithFire.fire.transform.localScale = Vector3.one * fire;
			yield return null;
		}

		hose.SetActive(false);
		Game.AudioHandler.StopHoseSound();
		Game.AudioHandler.StopFireSound();
		CurrentHouseWithFire.fire.SetActive(false);
		bool isSuccessful = fire <= 0;
		if (isSuccessful)
		{
			Game.AudioHandler.PlayWellDoneBuzzer();
			if (OnMissionSuccesful != null)
				OnMissionSuccesful();
		}
		else if (OnMissionFailed != null)
		{
			OnMissionFailed();
		}

		// Input, HUD and camera come back before the result window, which may turn input off again.
		TouchController.Active = true;
		UIManager.instance.ShowSpeedometer();
		UIManager.instance.ShowCoinsPanel();
		UIManager.instance.HideWaterGatheringPanel();
		CameraController.instance.ResetToPreviousCameraMode();
		MissionsController.instance.OnFireMissionFinished(isSuccessful);
	}
}
