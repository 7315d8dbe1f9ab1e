/*
 * Serializable holder of one sprite per Mission value. MissionCompletePanel uses one set for its
 * picture and another for its title text.
 */
using UnityEngine;

[System.Serializable]
public class MissionsImagesSet {

	[SerializeField]
	private Sprite _tutorialMission;

	[SerializeField]
	private Sprite _taxiMission;

	[SerializeField]
	private Sprite _policeMission;

	[SerializeField]
	private Sprite _firerescueMission;

	/// <summary>
	/// A Mission value without a case, or an unassigned slot, returns null, which the panel treats
	/// as "hide this image".
	/// </summary>
	public Sprite GetMissionImage(Mission typeOfMission) {
		Sprite image = null;

		switch (typeOfMission) {
			case Mission.Taxi:
				image = _taxiMission;
				break;

			case Mission.Police:
				image = _policeMission;
				break;

			case Mission.FireFight:
				image = _firerescueMission;
				break;

			case Mission.Tutorial:
				image = _tutorialMission;
				break;
		}
		return image;
	}

}
