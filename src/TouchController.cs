using UnityEngine;

/// <summary>
/// Reads the pointer: holding it down (while Active) drives the car forward, and a horizontal
/// swipe during a press chooses the car's next turn.
/// </summary>
public class TouchController : MonoBehaviour
{
	[SerializeField] private float swipeDistance = 60f;

	private static bool active = true;
	private static bool isTouchActive;

	private Vector3 pressPosition;
	private bool swipedThisPress;

	/// <summary>
	/// While false the pointer is ignored and a held touch counts as released.
	/// </summary>
	public static bool Active
	{
		get { return active; }
		set { active = value; }
	}

	public static bool IsTouchActive
	{
		get { return isTouchActive; }
	}

	private void Awake()
	{
		active = true;
		isTouchActive = false;
	}

	private void Update()
	{
		bool held = active && Input.GetMouseButton(0);

		if (held && !isTouchActive)
		{
			isTouchActive = true;
			pressPosition = Input.mousePosition;
			swipedThisPress = false;
			UIManager.instance.OnTouchStart();
		}
		else if (!held && isTouchActive)
		{
			isTouchActive = false;
			UIManager.instance.OnTouchUp();
		}

		if (isTouchActive && !swipedThisPress)
		{
			Vector3 delta = Input.mousePosition - pressPosition;
			if (Mathf.Abs(delta.x) >= swipeDistance && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
			{
				swipedThisPress = true;
				CarController.instance.SetNextTurn(delta.x > 0);
			}
		}
	}
}
