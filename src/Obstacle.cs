/*
 * Places one random obstacle model, taken from a set of named pools, on the left or right side of
 * this object and plays a destroy effect when it is removed. Initialize picks the side and the
 * model. DestroyObstacle shows the particle, hides the model and deactivates the whole object two
 * seconds later.
 */
using System.Collections.Generic;
using UnityEngine;
using DG;
using DG.Tweening;

public class Obstacle : MonoBehaviour
{
    public Transform leftPositionTransform;
    public Transform rightPositionTransform;

    public GameObject destroyParticle;

    public List<string> obstaclesPoolsNames = new List<string>();
    List<Pool> obstaclesPools = new List<Pool>();

    private GameObject obstacleRef;
    private bool inited = false;

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Guarded so the pools are looked up only once; Initialize calls it too, because
    /// Road.GenerateObstacle calls Initialize right after taking the object from its pool, before
    /// Start has run.
    /// </summary>
    private void Init()
    {
        if (inited)
            return;

        for (int i = 0; i < obstaclesPoolsNames.Count; i++)
        {
            obstaclesPools.Add(PoolManager.GetPoolByName(obstaclesPoolsNames[i]));
        }

        inited = true;
    }

    public void Initialize()
    {
        Init();

        int randomPosition = Random.Range(0, 2);
        if (randomPosition == 0)
            SpawnObcstacle(leftPositionTransform.position, new Vector3());
        else
            SpawnObcstacle(rightPositionTransform.position, new Vector3(0, 180, 0));
    }

    /// <summary>
    /// Needs at least one pool name. The right-hand spawn is turned 180 degrees, and the particle
    /// is given the same rotation.
    /// </summary>
    private void SpawnObcstacle(Vector3 position, Vector3 eulerRotation)
    {
        int index = Random.Range(0, obstaclesPools.Count);
        Transform poolObject = obstaclesPools[index].GetPooledObject(position, true).transform;
        poolObject.eulerAngles = eulerRotation;
        poolObject.SetParent(transform);
        obstacleRef = poolObject.gameObject;

        destroyParticle.transform.eulerAngles = eulerRotation;
        InitDestroyParticle();
    }

    /// <summary>
    /// Leaves the effect inactive with every child active, so enabling only the parent later shows
    /// all of it.
    /// </summary>
    private void InitDestroyParticle()
    {
        destroyParticle.SetActive(false);
        for (int i = 0; i < destroyParticle.transform.childCount; i++)
        {
            destroyParticle.transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    public void DestroyObstacle()
    {
        destroyParticle.SetActive(true);
        obstacleRef.SetActive(false);
        DOVirtual.DelayedCall(2, () =>
        {
            gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Clears the spawned model's own active flag, which deactivating its parent alone would not
    /// change.
    /// </summary>
    private void OnDisable()
    {
        if (obstacleRef != null)
        {
            obstacleRef.SetActive(false);
        }
    }
}
