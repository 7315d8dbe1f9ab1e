/*
 * Overrides InitCharacterAnimations to fill the inherited avaliableAnimations array with five
 * animation names.
 */
using UnityEngine;

public class StandingCityCharacter : CityCharacter
{
    protected override void InitCharacterAnimations()
    {
        avaliableAnimations = new string[]
        {
            "Idle", "talk", "standIdleNeutral", "standIdle", "reads_standing_newspaper"
        };
    }
}
