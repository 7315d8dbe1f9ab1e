/*
 * Declares one enum whose only member is SuccessfulMissionsCount.
 */
using UnityEngine;

public enum BufferedData
{
    SuccessfulMissionsCount
}
