/*
 * Base for city characters whose animation names are supplied by a subclass and whose per-frame
 * work is handed to IUpdatableComponent instances on the same object. Awake collects and
 * initializes those components, fills the animation list and disables itself. The visibility
 * callbacks toggle the Spine animation, the component and the visible flag. Callers of
 * UpdateRenderableObject drive the component updates.
 */
using Spine.Unity;
using UnityEngine;

public abstract class CityCharacter : MonoBehaviour, IRenderableObject {

    public SkeletonAnimation animationController;

    protected string[] avaliableAnimations;

    private IUpdatableComponent[] updatebleComponents;

    private bool _isVisible;

    protected CityCharacter() {

    }

    protected void Awake() {
        InitUpdatableComponents();
        // The subclass must fill avaliableAnimations here. With an empty array, GetAnimationName
        // indexes 0 and throws.
        InitCharacterAnimations();
        // The component starts disabled and is enabled only when OnBecameVisible fires.
        enabled = false;
    }

    protected abstract void InitCharacterAnimations();

    public string GetAnimationName() {
        return avaliableAnimations[Random.Range(0, avaliableAnimations.Length)];
    }

    private void InitUpdatableComponents() {
        // GetComponents searches only this GameObject, not its children.
        updatebleComponents = GetComponents<IUpdatableComponent>();
        for (int i = 0; i < updatebleComponents.Length; i++) {
            updatebleComponents[i].InitComponent();
        }
    }

    private void UpdateUpdatableComponents() {
        for (int i = 0; i < updatebleComponents.Length; i++) {
            updatebleComponents[i].UpdateComponent();
        }
    }

    #region IRenderableObject
    private void OnBecameVisible() {
        animationController.enabled = true;
        enabled = true;
        _isVisible = true;
    }

    private void OnBecameInvisible() {
        animationController.enabled = false;
        enabled = false;
        _isVisible = false;
    }

    public bool IsObjectRendered() {
        return _isVisible;
    }

    public void UpdateRenderableObject() {
        UpdateUpdatableComponents();
    }

    #endregion
}
