/*
 * Walks a menu character through a loop of three scene points using chained linear DOTween moves.
 * Start drops it at a random spot between firstPoint and secondPoint and sends it to secondPoint.
 * Each finished tween calls MoveCharacter, which starts the next leg, giving the cycle second,
 * third, second, first, second. The flip flags set its facing on each leg, and movingTween always
 * holds the running leg so it can be paused and resumed.
 */
using UnityEngine;
using DG;
using DG.Tweening;

public class MenuCharacter : Character
{
    [Header("References")]
    public RandomSkeletonAnimation randomSkeletonAnimation;

    public Transform firstPoint;
    public Transform secondPoint;
    public Transform thirdPoint;

    public bool firstFlip;
    public bool secondFlip;

    private bool movingRight = false;

    public float movingTime = 10;
    private int state;
    private Tween movingTween;

    private void Start()
    {
        StartMoving();
    }

    /// <summary>
    /// The first leg's time is scaled by the remaining distance so its speed matches full legs.
    /// With movingTime 10, a segment of length 8 and a start 2 units past firstPoint, 6 units
    /// remain and the leg takes 10 * 6 / 8 = 7.5 seconds.
    /// </summary>
    private void StartMoving()
    {
        Vector3 startPos = (secondPoint.position - firstPoint.position) * Random.Range(0f, 1f);

        transform.position = firstPoint.position + startPos;

        FirstMove((movingTime * (secondPoint.position - transform.position).magnitude) / (secondPoint.position - firstPoint.position).magnitude);
    }

    /// <summary>
    /// Acts on the leg running now; movingTween is null until Start has run.
    /// </summary>
    public void ContinueMoving()
    {
        movingTween.Play();
    }

    public void StopMoving()
    {
        movingTween.Pause();
    }


    private void FirstMove(float movingTime)
    {
        state = 0;
        movingTween = transform.DOMove(secondPoint.position, movingTime).OnComplete(() =>
        {
            MoveCharacter();
        }).SetEase(Ease.Linear);
        animationController.skeleton.flipX = firstFlip;
    }


    /// <summary>
    /// state names the leg to start and wraps back to 0 after 3. Full legs always take the
    /// movingTime field, and skin and animation are re-randomized only when leaving thirdPoint.
    /// </summary>
    private void MoveCharacter()
    {
        if (state == 0)
        {
            movingTween = transform.DOMove(thirdPoint.position, movingTime).OnComplete(() =>
            {
                MoveCharacter();
            }).SetEase(Ease.Linear);
            animationController.skeleton.flipX = secondFlip;
        }

        else if (state == 1)
        {
            randomSkeletonAnimation.Run();
            movingTween = transform.DOMove(secondPoint.position, movingTime).OnComplete(() =>
            {
                MoveCharacter();
            }).SetEase(Ease.Linear);
            animationController.skeleton.flipX = !secondFlip;
        }

        else if (state == 2)
        {
            movingTween = transform.DOMove(firstPoint.position, movingTime).OnComplete(() =>
            {
                MoveCharacter();
            }).SetEase(Ease.Linear);
            animationController.skeleton.flipX = !firstFlip;
        }

        else if(state == 3)
        {
            movingTween = transform.DOMove(secondPoint.position, movingTime).OnComplete(() =>
            {
                MoveCharacter();
            }).SetEase(Ease.Linear);
            animationController.skeleton.flipX = firstFlip;
        }

        state++;
        if (state >= 4)
            state = 0;
    }

    private void SetNewRotation(Vector3 newRotation)
    {
        transform.eulerAngles = newRotation;
    }
}
