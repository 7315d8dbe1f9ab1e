/*
 * Shows the player's coin count and animates its text with a punch-scale tween. Only one tween is
 * kept in _coinsTextAnimTween, and every start stops the previous one first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CoinsPanel : MonoBehaviour {
	public Image CoinsImage {
		get {
			return _coinsImage;
		}
	}

	[SerializeField]
	private Text _coinsText;

	[SerializeField]
	private Image _coinsImage;

	Tween _coinsTextAnimTween;

	public void UpdateCoinsText(int newValue, bool useTween = true) {
		if (useTween) {
			// Scale and the old tween are cleared before punching, so rapid updates never compound
			// into a growing scale.
			_coinsText.rectTransform.localScale = Vector3.one;
			StopCoinsScaleAnimation();

			_coinsTextAnimTween = _coinsText.rectTransform.DOPunchScale(new Vector3().Set(0.3f), 0.4f, 1).SetEase(Ease.OutCubic);
		}

		_coinsText.text = newValue.ToString();
	}

	public void Show() {
		gameObject.SetActive(true);
	}

	public void Hide() {
		gameObject.SetActive(false);
	}

	public void StartCoinsScaleAnimation(bool loop = false) {
		StopCoinsScaleAnimation();

		// A loop count of -1 makes DOTween repeat the punch until StopCoinsScaleAnimation kills
		// it.
		var loopsCount = loop ? -1 : 1;
		_coinsTextAnimTween = _coinsText.rectTransform.DOPunchScale(new Vector3().Set(0.3f), 
			0.4f, 1).SetEase(Ease.OutCubic).SetLoops(loopsCount);
	}

	public void StopCoinsScaleAnimation() {
		if (_coinsTextAnimTween != null && _coinsTextAnimTween.IsActive()) {
			// Killing without completing leaves the scale mid-punch, so it is set back to one by
			// hand.
			_coinsTextAnimTween.Kill(false);
			_coinsText.rectTransform.localScale = Vector3.one;
		}
	}

}
