/*
 * Marks a class for SceneLoaderBase to create by reflection and register as a scene offer.
 */
using System;

namespace OBTAVEL.SceneManagement
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=false)]
    public class InitializeSceneOfferAttribute : Attribute
    {
        public InitializeSceneOfferAttribute(){}
    }
}
