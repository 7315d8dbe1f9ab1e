using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named set of copies of one prefab. Inactive copies are handed out again; when none is free
/// a new copy is made, so the pool grows as needed.
/// </summary>
[System.Serializable]
public class Pool
{
	public string name;
	public GameObject prefab;
	public int amount = 10;
	/// <summary>
	/// Where the copies are kept; PoolManager's objectsContainer when empty.
	/// </summary>
	public Transform parent;

	[HideInInspector]
	public List<GameObject> pooledObjects = new List<GameObject>();

	private bool filled;

	/// <summary>
	/// Makes the first amount copies, inactive. Runs once.
	/// </summary>
	public void Fill()
	{
		if (filled)
			return;
		filled = true;
		for (int i = pooledObjects.Count; i < amount; i++)
		{
			CreateObject().SetActive(false);
		}
	}

	public GameObject GetPooledObject(Vector3 position, bool activate = true)
	{
		Fill();
		GameObject pooledObject = pooledObjects.Find(o => !o.activeSelf);
		if (pooledObject == null)
		{
			pooledObject = CreateObject();
			pooledObject.SetActive(false);
		}
		pooledObject.transform.position = position;
		if (activate)
			pooledObject.SetActive(true);
		return pooledObject;
	}

	private GameObject CreateObject()
	{
		Transform container = parent != null ? parent : PoolManager.instance.objectsContainer;
		GameObject newObject = Object.Instantiate(prefab, container);
		newObject.name = prefab.name;
		pooledObjects.Add(newObject);
		return newObject;
	}
}
