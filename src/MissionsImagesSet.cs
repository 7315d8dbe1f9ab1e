using UnityEngine;

/// <summary>
/// Serializable so that it is edited inline in the owning component's inspector.
/// </summary>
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
	/// Returns null for an unlisted mission or an unassigned slot. MissionCompletePanel hides the
	/// image on null.
	/// </summary>
	public Sprite GetMissionImage(Mission typeOfMission) {
		Sprite im = null;

		switch (typeOfMission) {
			case Mission.Taxi:
				im = _taxiMission;
				break;

			case Mission.Police:
				im = _policeMission;
				break;

			case Mission.FireFight:
				im = _firerescueMission;
				break;

			case Mission.Tutorial:
				im = _tutorialMission;
				break;
		}
		return im;
	}

}
