/*
 * Fills the inherited avaliableAnimations array with three animation names.
 */
using UnityEngine;

public class SittingCityCharacter : CityCharacter
{
    protected override void InitCharacterAnimations()
    {
        avaliableAnimations = new string[]
        {
            "Idle", "standIdle", "sitIdle2"
        };
    }
}
