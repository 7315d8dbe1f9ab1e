/*
 * A singleton kept across scene loads that holds a list of TempSpine objects. On request it
 * activates them all, moves them to one position and sets a 90-degree Y rotation.
 */
using System.Collections.Generic;
using UnityEngine;

public class TempPool : MonoBehaviour {
    [SerializeField]
    private List<TempSpine> _spines;

    private static TempPool _instance;
    public static TempPool Instance { get { return _instance; } }

    private void Start() {
        // Instance stays null until Start runs, so any caller before that gets null.
        _instance = this;
        DontDestroyOnLoad(this);
    }

    public void ActivateObjectsInPool(Vector3 positionToSet) {
        foreach(TempSpine spine in _spines) {
            spine.gameObject.SetActive(true);
            spine.transform.position = positionToSet;
            spine.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        }
    }
}
