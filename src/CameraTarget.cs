/*
 * Keeps this object at an offset from a target transform (the car or its model), written in
 * LateUpdate each frame. While the car is in the MovingCity state, one axis is pinned to the car's
 * roadConstantValue: x when moving north or south, z otherwise. After TurnToMoveChange that axis
 * eases over instead of jumping. In other states the whole position eases toward the offset point.
 * Start takes the city offset from CameraController and targets the car, and LerpOffset animates
 * the offset with a coroutine.
 */
using DG.Tweening;
using Game;
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    private Transform target;
    public Transform carTransform;
    public CarController carController;

    private Transform transformRef;

    private Vector3 offset;
    public Vector3 Offset
    {
        get { return offset; }
        set { offset = value; }
    }

    private bool isEnabled = true;
    /// <summary>
    /// Setting it to true jumps straight to the offset point instead of easing there from where it
    /// was left.
    /// </summary>
    public bool Enable
    {
        get
        {
            return isEnabled;
        }
        set {
            isEnabled = value;
            if (value == true)
                transform.position = target.TransformPoint(offset);
        }
    }

    private void Awake()
    {
        transformRef = transform;
    }

    private void Start()
    {
        offset = CameraController.instance.cameraOffsetCity;
        SetCarAsTarget();
    }
    /// <summary>
    /// TurnToMoveChange sets lerpToCenter, and LateUpdate clears it once within 0.1; tempConstVal
    /// carries the eased coordinate between frames.
    /// </summary>
    bool lerpToCenter;
    float tempConstVal;

    private void LateUpdate()
    {
        if (!isEnabled)
            return;
        var position = target.TransformPoint(offset);
        if (carController.state == CarController.State.MovingCity)
        {
            if (carController.movingDirection == Direction.N ||
                carController.movingDirection == Direction.S)
            {
                if (lerpToCenter)
                { 
                    // Each frame covers 20% of the remaining gap: from 2 toward 0 it goes 1.6,
                    // 1.28, 1.02… and falls under 0.1 after 14 frames.
                    position = Vector3.Lerp(position.SetX(tempConstVal), position.SetX(carController.roadConstantValue), 0.2f);
                    tempConstVal = position.x;
                    if (Mathf.Abs(position.x - carController.roadConstantValue) < 0.1F)
                    {
                        lerpToCenter = false;
                    }
                }
                else
                    position = position.SetX(carController.roadConstantValue);
            }
            else
            {
                if (lerpToCenter)
                {
                    position = Vector3.Lerp(position.SetZ(tempConstVal), position.SetZ(carController.roadConstantValue), 0.2f);
                    tempConstVal = position.z;
                    if (Mathf.Abs(position.z - carController.roadConstantValue) < 0.1F)
                    {
                        lerpToCenter = false;
                    }
                }
                else
                    position = position.SetZ(carController.roadConstantValue);
            }
            transformRef.position = position;
        }
        else
        {
            // A fixed 0.2 per frame, so the easing speed depends on frame rate.
            transformRef.position = Vector3.Lerp(transformRef.position, position, 0.2f);
        }
    }

    /// <summary>
    /// Reads movingDirection at call time to choose which coordinate to capture, so it should match
    /// the axis LateUpdate will pin next.
    /// </summary>
    public void TurnToMoveChange()
    {
        lerpToCenter = true;
        if (carController.movingDirection == Direction.N ||
                carController.movingDirection == Direction.S)
        {
            tempConstVal = transformRef.position.x;
        }
        else
        {
            tempConstVal = transformRef.position.z;
        }
    }

    public void SetCarAsTarget()
    {
        target = carTransform;
    }

    public void SetCarModelAsTarget()
    {
        target = CarController.instance.CarModel.transform;
    }

    public void LerpOffset(Vector3 newOffset, float transitionTime)
    {
        StartCoroutine(LerpOffsetCoroutine(newOffset, transitionTime));
    }

    System.Collections.IEnumerator LerpOffsetCoroutine(Vector3 newOffset, float transitionTime)
    {
        // Shortened to 90% so the interpolation finishes early; the final assignment below then
        // sets the exact target offset.
        transitionTime *= 0.9F;
        float timer = 0;
        Vector3 startOffset = offset;
        while (timer < transitionTime)
        {
            offset = Vector3.Lerp(startOffset, newOffset, timer / transitionTime);
            timer += Time.deltaTime;
            yield return null;
        }
        offset = newOffset;
    }
}
