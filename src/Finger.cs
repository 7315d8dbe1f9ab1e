/*
 * Extends BaseFinger with per-finger EasyTouch state: start time, previous position, tap count,
 * touch phase, gesture and last swipe direction.
 */
using UnityEngine;


public class Finger : BaseFinger {
	public float startTimeAction;
	public Vector2 oldPosition;
	public int tapCount;
	public TouchPhase phase;
	public EasyTouch.GestureType gesture;
	
	
	public EasyTouch.SwipeDirection oldSwipeType;
}
