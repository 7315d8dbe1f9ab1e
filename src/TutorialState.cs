using UnityEngine;

/// <summary>
/// Tutorial states in declared order; zero, the default, is WaitForTouch.
/// </summary>
public enum TutorialState
{
    WaitForTouch,
    AxcelerationLearn,
    TurningLearn,
    CoinsCollect,
    ChosingMission,
    Final
}
