/*
 * Flies a picked-up item icon to its HUD counter and then hides it. Water barrels head for
 * UIManager's water-drop image and every other type for the picked-bags target. The target
 * position is read once, on the first MoveToUI, and reused afterwards. The path matches CoinUI's:
 * two random waypoints and then the target.
 */
using UnityEngine;
using DG.Tweening;
using Game;
using System;
using UnityEngine.UI;

public class UIPickedItem : MonoBehaviour
{
    public ItemType itemType;
    [Header("References")]
    public RectTransform rectTransform;
    Vector3 itemUIPosition;
    bool inited;
    public float moveTime = 1f;

    public enum ItemType
    {
        MoneyBag,
        WaterBarrel
    }


    /// <summary>
    /// Called lazily because UIManager.instance must exist before its rects can be read.
    /// </summary>
    void Init()
    {
        if (itemType == ItemType.WaterBarrel)
        {
            var waterDropRect = UIManager.instance.waterDropImage.rectTransform;
            itemUIPosition = waterDropRect.position;
        }
        else
        {
            var bagUITargetRect = UIManager.instance.pickedBagsTarget;
            itemUIPosition = bagUITargetRect.position;

        }

        // Later calls skip Init, so a target that moves after the first flight is not re-read.
        inited = true;
    }

    public void MoveToUI(Action OnComplete)
    {
        if (!inited)
        {
            Init();
        }
        rectTransform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        Vector3 deltaPosition = itemUIPosition - rectTransform.position;
        // The first waypoint falls 20–50% of the way: a delta of (200, -100) gives x in 40..100
        // and y in -50..-20.
        Vector3 deltaPosition1 = new Vector3()
            .SetX(UnityEngine.Random.Range(deltaPosition.x * 0.2f, deltaPosition.x * 0.5f))
            .SetY(UnityEngine.Random.Range(deltaPosition.y * 0.2f, deltaPosition.y * 0.5f));
        // The second waypoint falls 50–80% of the way, so the icon keeps advancing before it
        // lands.
        Vector3 deltaPosition2 = new Vector3()
            .SetX(UnityEngine.Random.Range(deltaPosition.x * 0.5f, deltaPosition.x * 0.8f))
            .SetY(UnityEngine.Random.Range(deltaPosition.y * 0.5f, deltaPosition.y * 0.8f));

        Vector3[] path = new Vector3[] { transform.position + deltaPosition1, transform.position + deltaPosition2,
            itemUIPosition};
        rectTransform
        .DOPath(path, moveTime, PathType.Linear, PathMode.Full3D)
        .SetEase(Ease.OutSine)
        .OnComplete(() =>
        {
            // The callback runs before deactivation, so it can still read the icon's final state.
            OnComplete?.Invoke();
            gameObject.SetActive(false);

        });
    }
}
