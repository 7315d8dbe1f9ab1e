/*
 * Scene identifiers in declared order: None is zero, Game is six.
 */
using UnityEngine;

namespace OBTAVEL
{
    public enum Scenes
    {
        None,
        MainMenu,
        RateMeScene,
        PurchaseMeNew,
        HomeADSBox,
        NewAdsDemo,
        Game
    }
}
