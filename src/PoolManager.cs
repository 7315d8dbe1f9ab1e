using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the scene's object pools and finds them by name.
/// </summary>
public class PoolManager : MonoBehaviour
{
	public static PoolManager instance;

	public Transform objectsContainer;
	public List<Pool> pools = new List<Pool>();

	private void Awake()
	{
		instance = this;
		if (objectsContainer == null)
			objectsContainer = transform;
	}

	private void Start()
	{
		// Filled in Start, after every Awake, so the copies' OnEnable can use the scene's singletons.
		foreach (Pool pool in pools)
		{
			pool.Fill();
		}
	}

	/// <summary>
	/// Null when no pool has that name.
	/// </summary>
	public static Pool GetPoolByName(string poolName)
	{
		return instance.pools.Find(p => p.name == poolName);
	}
}
