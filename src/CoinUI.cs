/*
 * Flies a coin image across the screen to a target and then hides it. The default target, 25 units
 * left of UIManager's picked-coins rect, is recomputed on every enable. OnEnable also restores
 * clickability, full alpha and unit scale, so a coin that was hidden after an earlier flight
 * starts fresh. MoveToCoinsUI and MoveCoin build short linear paths with randomised waypoints,
 * call the caller's action and then deactivate the object.
 */
using System;
using DG.Tweening;
using Game;
using UnityEngine;
using UnityEngine.UI;

public class CoinUI : MonoBehaviour
{
    [Header("References")]
    public Image coinImageRef;
    public Button buttonRef;
    public RectTransform rectTransform;

    Vector3 coinUIPosition;
    public float coinMoveTime = 1f;
    public void Init(RectTransform targetRect)
    {
        var coinUITargetRect = UIManager.instance.PickedCoinsTarget;
        coinUIPosition = coinUITargetRect.position + Vector3.zero.SetX(-25);
    }

    void OnEnable()
    {
        var coinUITargetRect = UIManager.instance.PickedCoinsTarget;
        coinUIPosition = coinUITargetRect.position + Vector3.zero.SetX(-25);
        // These resets undo nothing done in this class itself, but make every enabled coin start
        // clickable and opaque.
        coinImageRef.raycastTarget = true;
        buttonRef.interactable = true;
        coinImageRef.color = coinImageRef.color.SetAlpha(1);
        transform.localScale = new Vector3(1, 1, 1);
    }

    public void MoveToCoinsUI(Action onCompleteAction)
    {
        rectTransform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        Vector3 deltaPosition = coinUIPosition - rectTransform.position;
        // The first waypoint lies 20–50% of the way on each axis, e.g. a delta x of 100 gives
        // 20..50, and z offset stays 0.
        Vector3 deltaPosition1 = new Vector3()
            .SetX(UnityEngine.Random.Range(deltaPosition.x * 0.2f, deltaPosition.x * 0.5f))
            .SetY(UnityEngine.Random.Range(deltaPosition.y * 0.2f, deltaPosition.y * 0.5f));
        // The second waypoint lies 50–80% of the way, so the path always moves forward on each
        // axis before landing.
        Vector3 deltaPosition2 = new Vector3()
            .SetX(UnityEngine.Random.Range(deltaPosition.x * 0.5f, deltaPosition.x * 0.8f))
            .SetY(UnityEngine.Random.Range(deltaPosition.y * 0.5f, deltaPosition.y * 0.8f));

        Vector3[] path = new Vector3[] { transform.position + deltaPosition1, transform.position + deltaPosition2,
            coinUIPosition};
        rectTransform
        .DOPath(path, coinMoveTime, PathType.Linear, PathMode.Full3D)
        .SetEase(Ease.OutSine)
        .OnComplete(() =>
        {
            onCompleteAction?.Invoke();
            // The callback fires before the coin hides itself, so it can still read the coin's
            // final state.
            gameObject.SetActive(false);

        });
    }

    public void MoveCoin(Action onCompleteAction, Vector3 finalScreenPosition, float movingTime = 1f)
    {
        rectTransform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        Vector3 deltaPosition = finalScreenPosition - rectTransform.position;
        // With only one random waypoint at 20–80% of the way, the path bends once before reaching
        // finalScreenPosition.
        Vector3 deltaPosition1 = new Vector3()
            .SetX(UnityEngine.Random.Range(deltaPosition.x * 0.2f, deltaPosition.x * 0.8f))
            .SetY(UnityEngine.Random.Range(deltaPosition.y * 0.2f, deltaPosition.y * 0.8f));

        Vector3[] path = new Vector3[] { transform.position +
            deltaPosition1, finalScreenPosition};
        rectTransform
        .DOPath(path, movingTime, PathType.Linear, PathMode.Full3D)
        .SetEase(Ease.OutSine)
        .OnComplete(() =>
        {
            onCompleteAction?.Invoke();
            gameObject.SetActive(false);

        });
    }

    void Disable()
    {
        gameObject.SetActive(false);
    }
}
