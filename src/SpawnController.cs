using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts coins, chests and obstacles on random roads at start, a new coin or chest after each
/// pick-up, and the mission items: water barrels and money bags.
/// </summary>
public class SpawnController : MonoBehaviour
{
	public static SpawnController instance;

	[SerializeField] private int coinsAmount = 20;
	[SerializeField] private int chestsAmount = 3;
	[SerializeField] private int obstaclesAmount = 5;
	[SerializeField] private int waterBarrelsAmount = 20;
	/// <summary>
	/// Random roads tried for one item before it is skipped.
	/// </summary>
	[SerializeField] private int placingAttempts = 10;

	private readonly List<Road> coinRoads = new List<Road>();
	private readonly List<Road> chestRoads = new List<Road>();
	private readonly List<Road> obstacleRoads = new List<Road>();

	private void Awake()
	{
		instance = this;
	}

	private IEnumerator Start()
	{
		// One frame later the roads and the navigation map are set up.
		yield return null;
		for (int i = 0; i < coinsAmount; i++)
			GenerateOnRandomRoad(coinRoads, road => road.GenerateCoin());
		for (int i = 0; i < chestsAmount; i++)
			GenerateOnRandomRoad(chestRoads, road => road.GenerateChest());
		for (int i = 0; i < obstaclesAmount; i++)
			GenerateOnRandomRoad(obstacleRoads, road => road.GenerateObstacle());
	}

	public void OnCoinPickedUp(Road road)
	{
		coinRoads.Remove(road);
		GenerateOnRandomRoad(coinRoads, r => r.GenerateCoin());
	}

	public void OnChestPickedUp(Road road)
	{
		chestRoads.Remove(road);
		GenerateOnRandomRoad(chestRoads, r => r.GenerateChest());
	}

	public void GenerateWaterBarrels()
	{
		List<Road> barrelRoads = new List<Road>();
		for (int i = 0; i < waterBarrelsAmount; i++)
			GenerateOnRandomRoad(barrelRoads, road => road.GenerateBarrel());
	}

	public void RemoveAllWaterBarrels()
	{
		DisableAll("WaterBarrel");
	}

	/// <summary>
	/// Bags already lying about are taken away first, so exactly amount bags are left, each on its
	/// own road in the middle of the lane.
	/// </summary>
	public void GenerateCityMoneyBags(int amount)
	{
		RemoveAllMoneyBags();
		List<Road> bagRoads = new List<Road>();
		for (int i = 0; i < amount; i++)
		{
			GenerateOnRandomRoad(bagRoads, road =>
			{
				if (road == CarController.instance.currentRoad)
					return false;
				PlaceMoneyBag(road);
				return true;
			});
		}
	}

	/// <summary>
	/// A money bag in the middle of the road's lane.
	/// </summary>
	public void PlaceMoneyBag(Road road)
	{
		PoolManager.GetPoolByName("MoneyBag").GetPooledObject(road.transform.position.SetY(0.2f), true).GetComponent<MoneyBag>().roadReference = road;
	}

	public void RemoveAllMoneyBags()
	{
		DisableAll("MoneyBag");
	}

	private void DisableAll(string poolName)
	{
		foreach (GameObject pooledObject in PoolManager.GetPoolByName(poolName).pooledObjects)
		{
			pooledObject.SetActive(false);
		}
	}

	/// <summary>
	/// Tries random stoppable roads not yet in usedRoads until generate places the item there.
	/// </summary>
	private bool GenerateOnRandomRoad(List<Road> usedRoads, Func<Road, bool> generate)
	{
		for (int i = 0; i < placingAttempts; i++)
		{
			Road road = NavigationController.instance[NavigationController.instance.GetRandomRoadToStop()];
			if (!usedRoads.Contains(road) && generate(road))
			{
				usedRoads.Add(road);
				return true;
			}
		}
		return false;
	}
}
