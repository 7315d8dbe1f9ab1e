/*
 * Runs the taxi passenger cutscene around the car. StartCutscene hides the speedometer and coins,
 * disables other characters, switches the camera and, on the highway, changes traffic state. It
 * then has the stored character enter or exit the car. OnCharacterSat and OnCharacterGetOut undo
 * that setup. SetTaxiCharacter must run before any cutscene, because both paths use
 * _taxiCharacter. The static instance is whichever object woke last.
 */
using Game;
using UnityEngine;
using DG.Tweening;
public class TaxiCutsceneController : MonoBehaviour {


	[SerializeField] CarController _carController;

	public static TaxiCutsceneController instance;
	TaxiCharacter _taxiCharacter;
	bool _isCutSceneInCity;

	void Awake() {
		instance = this;
	}

	public void SetTaxiCharacter(TaxiCharacter characterToSet) {
		_taxiCharacter = characterToSet;
	}

	public void StartCutscene(bool takeAPassanger) {
		
		UIManager.instance.HideSpeedometer();
		UIManager.instance.HideCoinsPanel();
		CharactersController.instance.DisableCharacters();
		CameraController.instance.CameraMode = CameraMode.TaxiCutscene;

		if (_carController.CurrentDriveMode == CarController.DriveMode.Highway) {
			HighwayTraficControler.instance.SetTraficEnableState(false, true);
		}
		if (takeAPassanger) {
			// Entering is delayed by 0.1 s, while exiting starts at once after activating the
			// character.
			DOVirtual.DelayedCall(0.1f, GetInCarScene);
		}
		else {
			GetOutOfCarScene();
		}
	}

	void GetInCarScene() {
		_taxiCharacter.EnterCar();
	}

	void GetOutOfCarScene() {
		_taxiCharacter.gameObject.SetActive(true);
		_taxiCharacter.ExitCar();
	}

	public void OnCharacterSat() {
		CameraController.instance.ResetToPreviousCameraMode();
		CarController.instance.DeactivateDriverAnimation();

		if (_carController.CurrentDriveMode == CarController.DriveMode.Highway) {
			HighwayTraficControler.instance.SetTraficEnableState(true, false);
			// After sitting on the highway, the car is shifted 2.7 units toward negative x.
			_carController.transformRef.position = _carController.transformRef.position.AddToX(-2.7f);
		}
		// Touch input is turned back on only here; the get-out path does not set it.
		TouchController.Active = true;

		UIManager.instance.ShowSpeedometer();
		UIManager.instance.ShowCoinsPanel();
	}

	public void OnCharacterGetOut() {
		// All restoring waits until the fade calls back, so the camera and HUD change out of view.
		UIManager.instance.FadeTransition(1f, null, () => {
			CarController.instance.DeactivateDriverAnimation();

			CameraController.instance.ResetToPreviousCameraMode();
			if (_carController.CurrentDriveMode == CarController.DriveMode.Highway) {
				HighwayTraficControler.instance.SetTraficEnableState(true, false);
				_carController.transformRef.position =
					_carController.transformRef.position.AddToX(-2.7f);
			}
			// Unlike the sit path, leaving also re-enables the car animator and the other
			// characters, then shows the Taxi completion panel.
			_carController.animator.enabled = true;

			CharactersController.instance.EnableCharacters();

			UIManager.instance.ShowSpeedometer();
			UIManager.instance.ShowCoinsPanel();

			UIManager.instance.ShowMissionCompletePanel(Mission.Taxi);
		});
	}

	public void DevStartCutscene(bool takeAPassanger, TaxiCharacter.CharacterType type) {
		// Unlike StartCutscene, this leaves the HUD and highway traffic untouched.
		CharactersController.instance.DisableCharacters();
		CameraController.instance.CameraMode = CameraMode.TaxiCutscene;
		if (takeAPassanger) {
			// The character faces yaw 90 by default; in Open mode it faces the car's right-hand
			// direction instead.
			var rotation = new Vector3(0, 90, 0);
			if (_carController.CurrentDriveMode == CarController.DriveMode.Open) {
				rotation = CharactersController.instance.GetRotationForDirection(
					CarController.GetRightDirection(_carController.movingDirection));
				if (_carController.movingDirection == Direction.E ||
					_carController.movingDirection == Direction.W) {
					// Moving east or west turns that rotation a further -180, so a yaw of 90
					// becomes -90.
					rotation = rotation.AddToY(-180);
				}
			}
			_taxiCharacter.transform.DORotate(rotation, 0.5f);
			DOVirtual.DelayedCall(0.1f, () => { DevGetInCarScene(type); } );
		}
		else {
			GetOutOfCarScene();
		}
	}

	public void DevGetInCarScene(TaxiCharacter.CharacterType type) {
		_taxiCharacter.DevEnterCar(type);
	}



	enum Taxi {
		CharachterEnter,
		CharachterExit		
	}

}
