/*
 * Defines combinable bit flags for city districts.
 */
using System;
using UnityEngine;


[Flags]
public enum CityDistricts
{
    /// <summary>
    /// Each member, None included, owns one bit: Beach | Park = 258.
    /// </summary>
    None            = 1 << 0,
    Beach           = 1 << 1,
    Building        = 1 << 2,
    BusinessCenter  = 1 << 3,
    Cottages        = 1 << 4,
    Farm            = 1 << 5,
    Industrial      = 1 << 6,
    OldTown         = 1 << 7,
    Park            = 1 << 8,
    Port            = 1 << 9
}
