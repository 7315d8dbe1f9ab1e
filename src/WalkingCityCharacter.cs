/*
 * Gives this city character four walk animation names through the InitCharacterAnimations
 * override.
 */
using UnityEngine;
using Game;
using Spine.Unity;
using Spine;

public class WalkingCityCharacter : CityCharacter
{
    protected override void InitCharacterAnimations()
    {
        avaliableAnimations = new string[] { "walk_1_main", "walk_2_main", "walkWithBag", "walkWithSuitCase" };
    }
}
