/*
 * Drives one mission card: it combines a free-availability flag with the mission's completion flag
 * from GameSettings and the player's coins to decide which overlays, sprites and buttons are
 * visible. OnMissionAvailable and OnMissionDisabled flip the flag and redraw through UpdateUI.
 * OnPressed starts the mission through MissionsController, free while it is available or at the
 * SetPrice cost once it is completed.
 */
using DG.Tweening;
using Game;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Mission choice panel. Every instance adds itself to a shared static list on Awake and leaves it
/// on destroy.
/// </summary>
public class CarPanel : MonoBehaviour {

	public Mission missionType;
	public Image panelBackImage;
	public Image startNowButtonImage;
	public Text missionAvailableTimerText;
	public GameObject activeImage;
	public GameObject disabledShadowImage;
	public GameObject disabledImage;
	public Text priceText;
	public Sprite availablePanel;
	public Sprite greenPanel;
	public Sprite redPanel;
	public Sprite greenCoinsButtonSprite;
	public Sprite redCoinsButtonSprite;

	bool isMissionAvailable;
	int price;
	static List<CarPanel> allPanelsRefs = new List<CarPanel>();
	public Action OnClicked;

	void Awake() {
		allPanelsRefs.Add(this);
	}

	void OnDestroy() {
		allPanelsRefs.Remove(this);
	}

	public void OnMissionAvailable() {
		AudioHandler.OnNewMissionAvailable();
		isMissionAvailable = true;
		UpdateUI();
		UIManager.instance.OnNewMissionIsActive(this);
	}

	public void OnMissionDisabled() {
		isMissionAvailable = false;
		UpdateUI();
	}
	public void OnPressed() {
		// Only two cases reach the start call: an available mission, or a completed one the player
		// pays for.
		if (!isMissionAvailable && !IsMissionCompleted()) return;

		// This local hides the field: an available mission gives 0, and a completed but
		// unavailable one with price 50 gives 50.
		var price = isMissionAvailable ? 0 : this.price;
		MissionsController.StartNewMission(missionType, price);
		OnClicked?.Invoke();
	}

	public void UpdateUI() {
		var isCompleted = IsMissionCompleted();
		startNowButtonImage.gameObject.SetActive(!isMissionAvailable && isCompleted);
		missionAvailableTimerText.gameObject.SetActive(isMissionAvailable);

		activeImage.SetActive(isMissionAvailable && isCompleted);
		disabledShadowImage.SetActive(!isMissionAvailable || !isCompleted);
		if (isMissionAvailable) {
			HighlightPanel();
			if (isCompleted) {
				panelBackImage.sprite = availablePanel;
			}
			else {
				panelBackImage.sprite = greenPanel;
			}
		}
		else {
			// When not available, 40 coins against a price of 50 turns both panel and button red,
			// and 50 or more turns them green.
			panelBackImage.sprite = CoinsManager.instance.Coins >= price ? greenPanel : redPanel;
			startNowButtonImage.sprite = CoinsManager.instance.Coins >= price ? greenCoinsButtonSprite : redCoinsButtonSprite;
		}

		// The disabled overlay shows only when the mission is neither completed nor available; an
		// available, uncompleted mission also plays its tip and clears the timer text.
		if (!IsMissionCompleted()) {
			if (isMissionAvailable) {
				disabledImage.SetActive(false);
				PlayMissionTip();
				UpdateTimer(string.Empty);
			}
			else {
				disabledImage.SetActive(true);
			}
		}
		else {
			disabledImage.SetActive(false);
		}


	}

	/// <summary>
	/// Any mission other than Taxi or Police, Tutorial included, reads the fire-fight completion
	/// flag.
	/// </summary>
	bool IsMissionCompleted() {
		if (missionType == Mission.Taxi) {
			return GameSettings.IsTaxiMissionCompleted;
		}
		else if (missionType == Mission.Police) {
			return GameSettings.IsPoliceMissionCompleted;
		}
		else {
			return GameSettings.IsFireFightMissionCompleted;
		}
	}

	void PlayMissionTip() {
		if (missionType == Mission.Taxi) {
			AudioHandler.PlayTutorialTaxiTip();
		}
		else if (missionType == Mission.Police) {
			AudioHandler.PlayTutorialPoliceTip();
		}
		else {
			AudioHandler.PlayTutorialFirefightTip();
		}
	}

	public void UpdateTimer(string timeString) {
		missionAvailableTimerText.text = timeString;
	}

	public void HighlightPanel(Action onHighlightEnd = null) {
		// Resetting the scale first makes a repeated punch start from rest rather than from a
		// half-scaled state.
		transform.localScale = Vector3.one;
		transform.DOPunchScale(new Vector3(0.2f,0.2f,0.2f), 2f, 4 , 1).OnComplete(() => {
			// The callback runs only if touch input is active when the two-second punch ends.
			if (TouchController.IsTouchActive && onHighlightEnd != null) {
				onHighlightEnd();
			}
		});
		if (!IsMissionCompleted()) {
			PlayMissionTip();
		}
		else {
			AudioHandler.OnNewMissionAvailable();
		}
	}

    /// <summary>
    /// Only the label changes here; the panel and button sprites pick up the new price on the next
    /// UpdateUI.
    /// </summary>
    public void SetPrice(int price) {
        this.price = price;
        priceText.text = price.ToString();
    }

}
