/*
 * When an animator state exits, sets an animator integer parameter to 0 or 1 at random.
 */
using UnityEngine;

public class MenuRandomAnimationBehaviour : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        animator.SetInteger("NexAnimationDirection", Random.Range(0, 2));
    }
}
