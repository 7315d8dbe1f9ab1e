/*
 * Pops up a mission-complete banner. It first scales up to 1.3 and then settles to 1, playing a
 * sound at the peak. Picture and title sprites are chosen per mission from two MissionsImagesSet
 * lookups. A background shine rotates each frame only after the pop-in and until HidePanel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;

public class MissionCompletePanel : MonoBehaviour {

	[SerializeField]
	private RectTransform _panel;

	[SerializeField]
	private Image _missionCompleteImage, _missionText;

	[SerializeField]
	private MissionsImagesSet _missionsImages, _missionsText;

	[SerializeField]
	RectTransform _mainShining;

	bool _canShinigRotate;

	public Action OnPanelShown;
    public Action OnPanelHidden;

    public void ShowPanel(Mission completedMission) {
		gameObject.SetActive(true);

		_panel.localScale = Vector3.zero;
		_panel.DOScale(Vector3.one * 1.3f, 0.4f).SetEase(Ease.Linear).OnComplete(() => {
			OBTAVEL.AudioController.PlaySound("tadam4", OBTAVEL.StreamGroup.FX, 1f, false);
			_panel.DOScale(Vector3.one * 1f, 0.2f).SetEase(Ease.Linear);
			_canShinigRotate = true;
		});

		Sprite completeSprite = _missionsImages.GetMissionImage(completedMission);
		// A null sprite hides the image, so a mission with no art leaves no empty frame.
		if (completeSprite != null) {
			_missionCompleteImage.sprite = completeSprite;
			if (!_missionCompleteImage.gameObject.activeSelf) {
				_missionCompleteImage.gameObject.SetActive(true);
			}
		} else {
			_missionCompleteImage.gameObject.SetActive(false);
		}

		Sprite textSprite = _missionsText.GetMissionImage(completedMission);
		if (textSprite != null) {
			_missionText.sprite = textSprite;
			if (!_missionText.gameObject.activeSelf) {
				_missionText.gameObject.SetActive(true);
			}
		} else {
			_missionText.gameObject.SetActive(false);
		}
        
        OnPanelShown?.Invoke();
	}
	public void HidePanel() {
		gameObject.SetActive(false);
		// Killing the scale tweens also stops a pending OnComplete from turning rotation back on
		// after the panel has hidden.
		_panel.DOKill();
		_canShinigRotate = false;

		OnPanelHidden?.Invoke();
	}

	void Update() {
		if (_canShinigRotate) {
			// Rotation is per frame, not per second: at 60 fps the shine turns 18 degrees each
			// second.
			_mainShining.transform.Rotate(new Vector3(0f, 0f, -0.3f));
		}
	}

}
