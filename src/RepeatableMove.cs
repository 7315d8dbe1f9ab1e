/*
 * Each call to UpdatePosition moves the object toward a fixed end point at constant speed, and
 * snaps it back to the start on arrival, so the motion loops.
 */
using UnityEngine;

public class RepeatableMove : MonoBehaviour
{
    [SerializeField] private Vector3 _startPosition;
    [SerializeField] private Vector3 _endPosition;
    [SerializeField] private float _movingSpeed;

    public void UpdatePosition()
    {
        transform.position = Vector3.MoveTowards(transform.position, _endPosition, _movingSpeed * Time.deltaTime);

        if (transform.position == _endPosition)
        {
            transform.position = _startPosition;
        }
    }
}
