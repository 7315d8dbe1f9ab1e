/*
 * Keeps its object across scene loads and hides it at once, waiting for TempPool to activate it.
 */
using UnityEngine;

public class TempSpine : MonoBehaviour {
    private void Awake() {
        DontDestroyOnLoad(this);
        gameObject.SetActive(false);
    }
}
