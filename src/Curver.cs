/*
 * Samples a Bezier curve whose control points are the input array, using de Casteljau's repeated
 * linear interpolation at evenly spaced values of t from 0 to 1, and returns the samples in order.
 */
using System.Collections.Generic;
using UnityEngine;

public class Curver : MonoBehaviour
{
    public static Vector3[] MakeSmoothCurve(Vector3[] arrayToCurve, float smoothness)
    {
        List<Vector3> points;
        List<Vector3> curvedPoints;
        int pointsLength = 0;
        int curvedLength = 0;

        if (smoothness < 1.0f) smoothness = 1.0f;

        pointsLength = arrayToCurve.Length;

        // Smoothness is first clamped to at least 1 and rounded; for 4 points and smoothness 3
        // this gives 11, so there are 12 samples at t = 0, 1/11, ..., 1.
        curvedLength = (pointsLength * Mathf.RoundToInt(smoothness)) - 1;
        curvedPoints = new List<Vector3>(curvedLength);

        float t = 0.0f;
        for (int pointInTimeOnCurve = 0; pointInTimeOnCurve < curvedLength + 1; pointInTimeOnCurve++)
        {
            t = Mathf.InverseLerp(0, curvedLength, pointInTimeOnCurve);

            // A fresh copy for each sample, because the loops below overwrite it in place and
            // leave the curve point in index 0.
            points = new List<Vector3>(arrayToCurve);

            for (int j = pointsLength - 1; j > 0; j--)
            {
                for (int i = 0; i < j; i++)
                {
                    points[i] = (1 - t) * points[i] + t * points[i + 1];
                }
            }

            curvedPoints.Add(points[0]);
        }

        return (curvedPoints.ToArray());
    }
}
