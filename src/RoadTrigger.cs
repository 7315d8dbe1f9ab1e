/*
 * Marks a trigger with one side of its road, taking the direction from the object's name; any name
 * without North, East or South becomes W.
 */
using UnityEngine;

public class RoadTrigger : MonoBehaviour
{
    private void Awake()
    {
        if (name.Contains("North"))
            directionOfTrigger = Direction.N;
        else if (name.Contains("East"))
            directionOfTrigger = Direction.E;
        else if (name.Contains("South"))
            directionOfTrigger = Direction.S;
        else
            directionOfTrigger = Direction.W;
    }

    private void Start()
    {
        
    }

    public Road roadReference;

    public Direction directionOfTrigger;

}
