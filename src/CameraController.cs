/*
 * Each LateUpdate, after every Update of the frame, moves the camera onto the target. Changing
 * CameraMode records the old mode and has the target blend to the new mode's offset over
 * offsetTransitionTime.
 */
using UnityEngine;

/// <summary>
/// Keeps the camera on the CameraTarget and sets the target's offset for each camera mode,
/// remembering the mode before the last change.
/// </summary>
public class CameraController : MonoBehaviour
{
	public static CameraController instance;

	public Vector3 cameraOffsetCity = new Vector3(0, 30, -15);
	[SerializeField] private Vector3 cameraOffsetHighway = new Vector3(0, 25, -20);
	[SerializeField] private Vector3 cameraOffsetFireFight = new Vector3(10, 25, -10);
	[SerializeField] private Vector3 cameraOffsetTaxiCutscene = new Vector3(8, 10, -8);
	[SerializeField] private float offsetTransitionTime = 1f;
	[SerializeField] private CameraTarget cameraTarget;

	private CameraMode cameraMode = CameraMode.City;
	private CameraMode previousCameraMode = CameraMode.City;

	public CameraMode CameraMode
	{
		get { return cameraMode; }
		set
		{
			// Setting the current mode is ignored, so it neither restarts the blend nor overwrites
			// previousCameraMode.
			if (value == cameraMode)
				return;
			previousCameraMode = cameraMode;
			cameraMode = value;
			cameraTarget.LerpOffset(GetOffset(value), offsetTransitionTime);
		}
	}

	private void Awake()
	{
		instance = this;
	}

	private void LateUpdate()
	{
		transform.position = cameraTarget.transform.position;
	}

	public void ResetToPreviousCameraMode()
	{
		// This goes through the setter, so the current mode becomes the previous one. Two calls in
		// a row swap between the last two modes.
		CameraMode = previousCameraMode;
	}

	private Vector3 GetOffset(CameraMode mode)
	{
		switch (mode)
		{
			case CameraMode.Highway: return cameraOffsetHighway;
			case CameraMode.FireFight: return cameraOffsetFireFight;
			case CameraMode.TaxiCutscene: return cameraOffsetTaxiCutscene;
			// City and any mode without its own case use the city offset.
			default: return cameraOffsetCity;
		}
	}
}
