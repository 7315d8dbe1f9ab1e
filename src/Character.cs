/*
 * Gives a character a random animation name based on its type, and keeps it turned toward the main
 * camera every frame. Awake takes the SkeletonAnimation from the first child, so that child must
 * carry one.
 */
using Spine.Unity;
using UnityEngine;

public class Character : MonoBehaviour {

    public enum CharacterType
    {
        Standing,
        Walking,
        Seating
    };

    private static string[] idleAnimations = { "Idle", "talk", "standIdleNeutral", "standIdle", "reads_standing_newspaper" };
    private static string[] walkAnimations = { "walk_1_main", "walk_2_main", "walkWithBag", "walkWithSuitCase" };

    public CharacterType characterType;

    public SkeletonAnimation animationController;

    protected virtual void Awake() {
        animationController = transform.GetChild(0).GetComponent<SkeletonAnimation>();
    }

    /// <summary>
    /// Standing picks one of five idle names and Walking one of four walk names, with integer
    /// Random.Range excluding the upper bound. Seating and any other value fall back to "Idle".
    /// </summary>
    public string GetAnimationName() {
        if(characterType == CharacterType.Standing) {
            return idleAnimations[Random.Range(0, idleAnimations.Length)];
        }
        else if(characterType == CharacterType.Walking) {
            return walkAnimations[Random.Range(0, walkAnimations.Length)];
        }
        return "Idle";
    }

    private void SetNewRotation(Vector3 newRotation) {
        transform.eulerAngles = newRotation;
    }

    private void Update() {
        // This runs only while the component is enabled, and CharacterAnimationDisabler turns it
        // off when the character is unseen, which stops the turning.
        transform.LookAt(Camera.main.transform);
    }
}
