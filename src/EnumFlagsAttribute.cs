/*
 * A marker attribute with no data, built on Unity's PropertyAttribute.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
    public EnumFlagsAttribute() {}
}
