/*
 * Operator skins; None comes last, so the zero default is Taxi.
 */
using UnityEngine;

public enum OperatorSkin
{
    Taxi,
    Police,
    FireRescue,
    None
}
