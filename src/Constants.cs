/*
 * Holds shared string constants; GraphicsQuality is the only one defined.
 */
using UnityEngine;


public static class Constants 
{
    public const string GraphicsQuality = "GraphicsQuality";
}
