/*
 * Finger animation kinds for the tutorial, with None as zero and the rest in alphabetical order.
 */
using UnityEngine;

namespace Tutorial
{
    public enum FingerAnimations
    {
        None,
        Clean,
        Double_Tap,
        Idle,
        Point_Down,
        Point_Left,
        Point_Right,
        Point_Up,
        Shake,
        /// <summary>
        /// Each swipe direction has a moving and a Stationary variant, adjacent in value.
        /// </summary>
        Swipe_Down,
        Swipe_Down_Stationary,
        Swipe_Left,
        Swipe_Left_Stationary,
        Swipe_Right,
        Swipe_Right_Stationary,
        Swipe_Up,
        Swipe_Up_Stationary,
        Tap,
        Tap_Down,
        Tap_Down_Idle,
        Tap_Scaling,
        Tap_Up,
        Twist_ClockWise,
        Twist_CounterClockWise,
        Wipe,
        Zoom_In,
        Zoom_Out,
    }
}
