/*
 * Turns its object to face an assigned camera each time UpdateComponent is called. InitComponent
 * only logs an error when no camera is set, and UpdateComponent would then throw.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour, IUpdatableComponent {
    [SerializeField]
    private Camera _cameraToLook;

    public void InitComponent() {
        if(_cameraToLook == null) {
            Debug.LogError("Camera reference not set to an instance of an object " + gameObject.name);
        }
    }

    public void UpdateComponent() {
        transform.LookAt(_cameraToLook.transform);
    }

    public void SetCameraToLook(Camera cameraToLook) {
        _cameraToLook = cameraToLook;
    }

    /// <summary>
    /// Lets the facing be applied once from the editor's context menu.
    /// </summary>
    [ContextMenu("SetTransform")]
    public void SetTransform() {
        UpdateComponent();
    }
}
