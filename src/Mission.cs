/*
 * Mission kinds; None is zero, the value of an unset field.
 */
using UnityEngine;

public enum Mission
{ 
    None,
    Taxi,
    Police,
    FireFight,
    HighwayPrepare,
    Tutorial
}
