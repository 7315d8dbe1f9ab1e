/*
 * Switches a Spine animation and its parent's Character on and off as the renderer becomes visible
 * or invisible, so off-screen characters neither animate nor turn. Awake builds the skeleton and
 * then starts in the disabled state until Unity reports visibility. Subclasses can override the
 * virtual hooks.
 */
using Spine.Unity;
using UnityEngine;

public class CharacterAnimationDisabler : MonoBehaviour {

    protected SkeletonAnimation spineController;
    protected Character character;
    private bool isChild;

    protected virtual void Awake() {
        spineController = GetComponent<SkeletonAnimation>();
        character = transform.parent.GetComponent<Character>();
        // The skeleton is built here because Start reads skeleton.Skin.
        spineController.Initialize(true);
        OnBecameInvisible();
    }

    protected virtual void Start() {
        // Marks the character as a child when the skin name contains "Son" or "Daughter".
        if (spineController.skeleton.Skin.name.Contains("Son") || spineController.skeleton.Skin.name.Contains("Daughter"))
        {
            isChild = true;
        }
    }

    protected virtual void OnBecameVisible() {
        OnVisible();
    }

    protected virtual void OnBecameInvisible() {
        OnInvisible();
    }

    protected virtual void OnVisible() {
        spineController.enabled = true;
        character.enabled = true;
    }

    protected virtual void OnInvisible() {
        spineController.enabled = false;
        character.enabled = false;
    }
}
