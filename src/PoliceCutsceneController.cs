using System.Collections;
using UnityEngine;

/// <summary>
/// The police mission's start scene (the crime is heard, the car turns into a police car) and its
/// finish scene (the police raid blocks the criminals and makes the arrest).
/// </summary>
public class PoliceCutsceneController : MonoBehaviour
{
	/// <summary>
	/// Police cars that block the road at the arrest; placed by SetRaidBlockerPosition.
	/// </summary>
	[SerializeField] private GameObject raidBlocker;
	[SerializeField] private float crimeSoundTime = 2f;
	[SerializeField] private float carChangingTime = 1.5f;
	[SerializeField] private float arrestTime = 3f;

	public IEnumerator PlayStartCutScene(MissionsController.PoliceMissionType missionType)
	{
		// The crime: a stolen car's alarm, a bank alarm, or shots.
		if (missionType == MissionsController.PoliceMissionType.CarStealing)
			Game.AudioHandler.PlayAlarmSound();
		else if (missionType == MissionsController.PoliceMissionType.MoneyGathering)
			Game.AudioHandler.PlayBankAlarmSound();
		else
			Game.AudioHandler.PlayShootSound();
		yield return new WaitForSeconds(crimeSoundTime);

		Game.AudioHandler.PlayCarChangingSound();
		yield return new WaitForSeconds(carChangingTime);
		Game.AudioHandler.PlayCarStartEngineSound();
	}

	public IEnumerator PlayFinishCutScene(MissionsController.PoliceMissionType missionType, float delay)
	{
		yield return new WaitForSeconds(delay);

		// Car chases end in a raid at the blocker; the robbers' bags are put down by the car.
		bool isRaid = missionType != MissionsController.PoliceMissionType.MoneyGathering;
		if (isRaid)
		{
			raidBlocker.SetActive(true);
			Game.AudioHandler.PlayCarBrakeSound();
		}
		else
		{
			Game.AudioHandler.PlayPutMoneyBagSound();
		}
		Game.AudioHandler.PlayFearEmotion();
		Game.AudioHandler.PlayCameraSound();
		yield return new WaitForSeconds(arrestTime);

		if (isRaid)
			raidBlocker.SetActive(false);
	}

	public void SetRaidBlockerPosition(Transform raidPoint)
	{
		raidBlocker.transform.position = raidPoint.position;
		raidBlocker.transform.rotation = raidPoint.rotation;
	}
}
