using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The road grid and the route to the current destination. Roads sit in roadObjectsMap at their
/// coordinates, with one spare (null) cell beyond the largest x and y. A route is searched
/// breadth-first over the directions open on both sides of each step.
/// </summary>
public class NavigationController : MonoBehaviour
{
	public static NavigationController instance;

	/// <summary>
	/// Pavement distance from the road centre, as in Walk.
	/// </summary>
	private const float PavementOffset = 4f;

	public Road mostWRoad;
	public Road mostNRoad;

	public Road[,] roadObjectsMap;

	[SerializeField] private GameObject parkingCarModel;

	internal static readonly Direction[] directions = { Direction.N, Direction.E, Direction.S, Direction.W };

	private readonly List<Road> stoppableRoads = new List<Road>();
	private readonly List<Road> route = new List<Road>();
	private RoadCoordinates destination;

	public Road this[RoadCoordinates coordinates]
	{
		get { return roadObjectsMap[coordinates.x, coordinates.y]; }
	}

	/// <summary>
	/// The map is built here, before any Start, since city characters read it in their Awake.
	/// </summary>
	private void Awake()
	{
		instance = this;
		Init();
	}

	public static RoadCoordinates GetNextRoad(RoadCoordinates from, Direction direction)
	{
		switch (direction)
		{
			case Direction.N: return new RoadCoordinates(from.x, from.y - 1);
			case Direction.E: return new RoadCoordinates(from.x + 1, from.y);
			case Direction.S: return new RoadCoordinates(from.x, from.y + 1);
			case Direction.W: return new RoadCoordinates(from.x - 1, from.y);
			default: return new RoadCoordinates(from.x, from.y);
		}
	}

	/// <summary>
	/// The direction from one road to a neighbouring one, or None.
	/// </summary>
	public static Direction GetDirection(RoadCoordinates from, RoadCoordinates to)
	{
		foreach (Direction direction in directions)
		{
			if (GetNextRoad(from, direction) == to)
				return direction;
		}
		return Direction.None;
	}

	/// <summary>
	/// Moves the mover up to distance toward the road's centre (at the mover's height). True when it
	/// got there, with distance cut by the way it took; else the whole distance is used up.
	/// </summary>
	public static bool MoveToRoad(Transform mover, Road road, ref float distance)
	{
		Vector3 target = road.transform.position.SetY(mover.position.y);
		float left = Vector3.Distance(mover.position, target);
		bool reached = distance >= left;
		mover.position = reached ? target : Vector3.MoveTowards(mover.position, target, distance);
		distance = reached ? distance - left : 0;
		return reached;
	}

	/// <summary>
	/// The pavement beside the road: east of a north-south road, else south of it.
	/// </summary>
	public static Vector3 GetCharacterPosition(RoadCoordinates coordinates)
	{
		Road road = instance[coordinates];
		if (road.IsDirectionAllowed(Direction.N) || road.IsDirectionAllowed(Direction.S))
			return road.transform.position + new Vector3(PavementOffset, 0, 0);
		return road.transform.position + new Vector3(0, 0, -PavementOffset);
	}

	/// <summary>
	/// Rebuilds the map from the roads in the scene, marks straight pathable roads as places to
	/// stop, and searches the route again when one is set.
	/// </summary>
	public void Init()
	{
		Road[] roads = FindObjectsOfType<Road>();
		int maxX = 0, maxY = 0;
		foreach (Road road in roads)
		{
			// isStraight initialises the road's type and coordinates when not done yet.
			_ = road.isStraight;
			maxX = Mathf.Max(maxX, road.coordinates.x);
			maxY = Mathf.Max(maxY, road.coordinates.y);
		}

		roadObjectsMap = new Road[maxX + 2, maxY + 2];
		stoppableRoads.Clear();
		foreach (Road road in roads)
		{
			roadObjectsMap[road.coordinates.x, road.coordinates.y] = road;
			UpdateStopFlag(road);
		}

		if (destination != null)
			BuildRoute();
	}

	/// <summary>
	/// Call after changing a road's directions: rebuilds its next-road table and its stop flag.
	/// </summary>
	public void UpdateRoad(RoadCoordinates coordinates)
	{
		Road road = this[coordinates];
		road.SetDirection(Direction.None);
		UpdateStopFlag(road);
	}

	private void UpdateStopFlag(Road road)
	{
		road.IsAllowedToStop = road.isStraight && road.isPathable;
		stoppableRoads.Remove(road);
		if (road.IsAllowedToStop)
			stoppableRoads.Add(road);
	}

	public RoadCoordinates GetRandomRoadToStop()
	{
		return stoppableRoads[Random.Range(0, stoppableRoads.Count)].coordinates;
	}

	/// <summary>
	/// A district that has at least one road to stop on.
	/// </summary>
	public CityDistricts GetRandomDistrict()
	{
		var districts = new List<CityDistricts>();
		foreach (Road road in stoppableRoads)
		{
			foreach (CityDistricts district in Enum.GetValues(typeof(CityDistricts)))
			{
				if (district != CityDistricts.None && (road.roadDistricts & district) == district && !districts.Contains(district))
					districts.Add(district);
			}
		}
		return districts[Random.Range(0, districts.Count)];
	}

	public RoadCoordinates GetRandomRoadAtDistrict(CityDistricts district)
	{
		List<Road> roads = stoppableRoads.FindAll(road => (road.roadDistricts & district) == district);
		return roads[Random.Range(0, roads.Count)].coordinates;
	}

	public void SetNewDestinationPoint(RoadCoordinates destinationPoint)
	{
		destination = destinationPoint;
		BuildRoute();

		parkingCarModel.transform.position = this[destinationPoint].transform.position;
		parkingCarModel.SetActive(true);
	}

	public void StopNavigation()
	{
		destination = null;
		route.Clear();
	}

	public void HideParkingCarModel()
	{
		parkingCarModel.SetActive(false);
	}

	/// <summary>
	/// True when the road allows the direction and the neighbour there allows coming back.
	/// </summary>
	public bool IsOpen(Road road, Direction direction)
	{
		if (direction == Direction.None || !road.IsDirectionAllowed(direction))
			return false;
		Road next = this[GetNextRoad(road.coordinates, direction)];
		return next != null && next.IsDirectionAllowed(CarController.GetOppositeDirection(direction));
	}

	/// <summary>
	/// The direction the route takes out of the road, or None when the road is not on it.
	/// </summary>
	public Direction GetNavigationDirection(Road road)
	{
		int index = route.IndexOf(road);
		if (index < 0 || index + 1 >= route.Count)
			return Direction.None;
		return GetDirection(road.coordinates, route[index + 1].coordinates);
	}

	/// <summary>
	/// The way out of the road for a car heading movingDirection: preferred if open and not back,
	/// else straight on, else another open way; back only at a dead end. None when nothing is open.
	/// </summary>
	public Direction GetWayOn(Road road, Direction movingDirection, Direction preferred = Direction.None)
	{
		Direction back = CarController.GetOppositeDirection(movingDirection);
		if (preferred != back && IsOpen(road, preferred))
			return preferred;
		if (IsOpen(road, movingDirection))
			return movingDirection;
		foreach (Direction direction in directions)
		{
			if (direction != back && IsOpen(road, direction))
				return direction;
		}
		return IsOpen(road, back) ? back : Direction.None;
	}

	/// <summary>
	/// Called by the car at each road it reaches. At the destination the navigation stops and the
	/// missions hear of it; after a crossroad the turn is judged against the route; off the route
	/// a new one is searched.
	/// </summary>
	public void OnCarEnteredRoad(Road road, Road previousRoad)
	{
		if (destination == null)
			return;

		if (road.coordinates == destination)
		{
			StopNavigation();
			HideParkingCarModel();
			MissionsController.instance.OnDestinationReached();
			return;
		}

		if (previousRoad.isCrossRoad)
		{
			int previousIndex = route.IndexOf(previousRoad);
			if (previousIndex >= 0 && previousIndex + 1 < route.Count && route[previousIndex + 1] == road)
				MissionsController.instance.OnMadeRightTurn();
			else
				MissionsController.instance.OnMadeWrongTurn();
		}

		// The route is kept from the car's road on: a route that loops back past its start
		// then leads on at the second pass.
		int index = route.IndexOf(road);
		if (index < 0)
			BuildRoute();
		else
			route.RemoveRange(0, index);
	}

	/// <summary>
	/// From the car: through the road it is already heading to, or without turning back when it
	/// is not heading anywhere yet (back only if nothing else leads there).
	/// </summary>
	private void BuildRoute()
	{
		route.Clear();
		CarController car = CarController.instance;
		Road start = car.currentRoad;
		List<Road> path;
		if (car.NextRoad != null)
		{
			path = Search(car.NextRoad, start) ?? Search(car.NextRoad, null);
			if (path != null)
				path.Insert(0, start);
		}
		else
		{
			Road behind = this[GetNextRoad(start.coordinates, CarController.GetOppositeDirection(car.movingDirection))];
			path = Search(start, behind) ?? Search(start, null);
		}
		if (path != null)
			route.AddRange(path);
	}

	/// <summary>
	/// Breadth-first search from start to the destination; the first step may not go to
	/// notFirst. Returns the roads from start to the destination, or null.
	/// </summary>
	private List<Road> Search(Road start, Road notFirst)
	{
		var cameFrom = new Dictionary<Road, Road>();
		var queue = new Queue<Road>();
		cameFrom[start] = null;
		queue.Enqueue(start);
		while (queue.Count > 0)
		{
			Road road = queue.Dequeue();
			if (road.coordinates == destination)
			{
				var path = new List<Road>();
				for (Road r = road; r != null; r = cameFrom[r])
					path.Insert(0, r);
				return path;
			}
			foreach (Direction direction in directions)
			{
				if (!IsOpen(road, direction))
					continue;
				Road next = this[GetNextRoad(road.coordinates, direction)];
				if (cameFrom.ContainsKey(next) || (road == start && (object)next == notFirst))
					continue;
				cameFrom[next] = road;
				queue.Enqueue(next);
			}
		}
		return null;
	}
}
