/*
 * Builds, in the constructor, a small street of Road objects, an inactive car parked at its east
 * end, object pools for spawned items and a NavigationController anchored at the north-west road.
 * It then checks each component against that street, with Host.Frame and Host.Run supplying time.
 * Roads are looked up by grid position through R, and expected coordinates and world positions
 * follow from the 12-unit spacing that Add applies. Later sections check RoadCoordinates, Curver
 * and Triple directly, and build a walker and a camera target that use the street's roads and car.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using Xunit;

// The road grid and the small game jobs beside it: Road, RoadCoordinates, Curver, Triple,
// RoadTrigger, Walk and the camera target.
[Collection("engine")]
public class RoadTests
{
	// Grid (x east, y south, 12 units apart): a street along y=1 from (1,1) to (5,1), the crossroad
	// (4,1) and a dead end (4,2) south of it.
	readonly Dictionary<string, Road> roads = new Dictionary<string, Road>();
	/// <summary>
	/// The car's road, (5,1), is refused by the spawning rules, and the camera tests set its lane
	/// value, heading and state.
	/// </summary>
	readonly CarController car;

	public RoadTests()
	{
		Framework.Reset();
		// (1,1) and (5,1) open only inward and (4,2) only north, so each street end and the dead
		// end has a single opening; the name "Road3" makes (4,1) the crossroad.
		Add("Road1", 1, 1, Direction.E);
		Add("Road1", 2, 1, Direction.E | Direction.W);
		Add("Road1", 3, 1, Direction.E | Direction.W);
		Add("Road3", 4, 1, Direction.E | Direction.W | Direction.S);
		Add("Road1", 5, 1, Direction.W);
		Add("Road1", 4, 2, Direction.N);

		var carObject = new GameObject("Car");
		// Kept inactive, so Unity calls none of its scripts' Awake or Update; the tests use its
		// fields as data.
		carObject.SetActive(false);
		car = CarController.instance = carObject.AddComponent<CarController>();
		car.currentRoad = R(5, 1);

		var pools = new GameObject("Pools").AddComponent<PoolManager>();
		// Each pool has one inactive prefab with amount 1. Coin and chest prefabs get their own
		// Animator wired in, and the obstacle prefab gets left and right points 2 units out, a
		// particle child and the name of the model pool.
		Pool coins = PoolOf("Coins", typeof(Coin), typeof(Animator));
		coins.prefab.GetComponent<Coin>().animatorRef = coins.prefab.GetComponent<Animator>();
		Pool chests = PoolOf("Chests", typeof(Chest), typeof(Animator), typeof(Collider));
		chests.prefab.GetComponent<Chest>().animatorRef = chests.prefab.GetComponent<Animator>();
		pools.pools.AddRange(new[] { coins, chests });
		pools.pools.Add(PoolOf("WaterBarrel", typeof(WaterBarrel)));
		pools.pools.Add(PoolOf("ObstacleModel"));
		Pool obstacles = PoolOf("Obstacle", typeof(Obstacle));
		var obstacle = obstacles.prefab.GetComponent<Obstacle>();
		obstacle.leftPositionTransform = Child(obstacle.transform, "Left", new Vector3(-2, 0, 0));
		obstacle.rightPositionTransform = Child(obstacle.transform, "Right", new Vector3(2, 0, 0));
		obstacle.destroyParticle = Child(obstacle.transform, "Particle", Vector3.zero).gameObject;
		obstacle.obstaclesPoolsNames.Add("ObstacleModel");
		pools.pools.Add(obstacles);

		var navObject = new GameObject("Navigation");
		// The NavigationController stays inactive until its west and north anchors and the private
		// parkingCarModel field are set, so activation finds them; (1,1) serves as both anchors.
		navObject.SetActive(false);
		var nav = navObject.AddComponent<NavigationController>();
		nav.mostWRoad = nav.mostNRoad = R(1, 1);
		Host.SetField(nav, "parkingCarModel", new GameObject("Parking"));
		navObject.SetActive(true);
	}

	Road R(int x, int y) { return roads[x + "," + y]; }

	// Positions only: the coordinates are left zero for the road to work out.
	Road Add(string name, int x, int y, Direction directions)
	{
		var road = new GameObject(name).AddComponent<Road>();
		// Grid (x, y) maps to world (12(x-1), 0, -12(y-1)), so (1,1) sits at the origin and (4,2)
		// at (36, 0, -12).
		road.transform.position = new Vector3((x - 1) * 12, 0, -(y - 1) * 12);
		road.coordinates = RoadCoordinates.zero;
		road.allowedDirections = directions;
		// Side colliders sit 5 units out from the centre: north toward +z, east toward +x.
		road.northCollider = Child(road.transform, "North", new Vector3(0, 0, 5)).gameObject;
		road.eastCollider = Child(road.transform, "East", new Vector3(5, 0, 0)).gameObject;
		road.southCollider = Child(road.transform, "South", new Vector3(0, 0, -5)).gameObject;
		road.westCollider = Child(road.transform, "West", new Vector3(-5, 0, 0)).gameObject;
		// Only the four side children exist at this point, so each of them gets a Collider.
		foreach (Transform side in road.transform)
			side.gameObject.AddComponent<Collider>();
		road.barrierPrefab = new GameObject("Barrier");
		road.barrierPrefab.SetActive(false);
		// An Add at an occupied position replaces the entry that R returns.
		roads[x + "," + y] = road;
		return road;
	}

	static Transform Child(Transform parent, string name, Vector3 offset)
	{
		var t = new GameObject(name).transform;
		// Parenting comes first and the world position is set after it, so offset is in world
		// units from the parent.
		t.SetParent(parent);
		t.position = parent.position + offset;
		return t;
	}

	static Pool PoolOf(string name, params System.Type[] components)
	{
		var prefab = new GameObject(name);
		prefab.SetActive(false);
		foreach (System.Type type in components)
			prefab.AddComponent(type);
		return new Pool { name = name, prefab = prefab, amount = 1 };
	}

	// --- Road ---

	[Theory]
	[InlineData("Road2", Road.RoadType.Crossroad)]
	[InlineData("Road3", Road.RoadType.Crossroad)]
	[InlineData("Road0", Road.RoadType.GasStation)]
	[InlineData("Road4", Road.RoadType.Turn)]
	[InlineData("Road1", Road.RoadType.Straight)]
	[InlineData("Road0 Road4", Road.RoadType.GasStation)]
	public void Road_TypeComesFromTheName(string name, Road.RoadType type)
	{
		// The road is placed at (9,9), away from the street. "Road0 Road4" contains both names and
		// still gives GasStation.
		Road road = Add(name, 9, 9, Direction.N);
		Assert.Equal(type == Road.RoadType.Straight, road.isStraight);
		Assert.Equal(type, road.type);
	}

	[Fact]
	public void Road_CoordinatesCountTwelveUnitsFromMostWestAndNorthRoads()
	{
		// (4,2) is 36 units east and 12 south of the anchor at the origin: 36/12 + 1 = 4 and 12/12
		// + 1 = 2.
		Assert.Equal(new RoadCoordinates(4, 2), R(4, 2).coordinates);
		Assert.Same(R(4, 2), NavigationController.instance[new RoadCoordinates(4, 2)]);

		// Coordinates set by hand stay as set, though the position alone would give (2,2).
		Road placed = Add("Road1", 2, 2, Direction.N);
		placed.coordinates = new RoadCoordinates(7, 7);
		Assert.True(placed.isStraight);
		Assert.Equal(new RoadCoordinates(7, 7), placed.coordinates);
	}

	[Fact]
	public void Road_NextRoadIsTheNeighbourThroughTheOtherOpening()
	{
		// (2,1) opens east and west; asking with W gives the east neighbour (3,1), and asking with
		// E gives the west neighbour (1,1).
		Assert.Equal(new RoadCoordinates(3, 1), R(2, 1).GetNextOnlyDirection(Direction.W));
		Assert.Equal(new RoadCoordinates(1, 1), R(2, 1).GetNextOnlyDirection(Direction.E));
	}

	[Fact]
	public void Road_NextRoadTableRules()
	{
		// An empty slot falls back to the alternative direction's slot; None maps to slot 0.
		Assert.Equal(new RoadCoordinates(3, 1), R(2, 1).GetNextOnlyDirection(Direction.N, Direction.W));
		// (1,1) opens only east, yet asking with E gives its east neighbour (2,1).
		Assert.Equal(new RoadCoordinates(2, 1), R(1, 1).GetNextOnlyDirection(Direction.E));
		// A single north opening writes both entries into slot 0, the empty one last.
		Assert.Equal(RoadCoordinates.zero, R(4, 2).GetNextOnlyDirection(Direction.N));
		// Crossroads get no table.
		Assert.Null(R(4, 1).GetNextOnlyDirection(Direction.W));
	}

	[Fact]
	public void Road_DirectionsAreFlagsAndChangesRebuildTheTable()
	{
		Road road = R(1, 1);
		road.SetDirection(Direction.W);
		// SetDirection adds to the existing flags, so (1,1) now opens both E and W and the
		// combined check passes.
		Assert.True(road.IsDirectionAllowed(Direction.E | Direction.W));
		Assert.Equal(new RoadCoordinates(2, 1), road.GetNextOnlyDirection(Direction.W));

		// With west alone, the west slot is empty and slot 0 holds the road beyond the west end.
		road.UnsetDirection(Direction.E);
		// The combined mask fails once E is removed, so every flag in a mask must be allowed.
		Assert.False(road.IsDirectionAllowed(Direction.E | Direction.W));
		// (0,1) is a coordinate with no road in this grid; the table holds coordinates.
		Assert.Equal(new RoadCoordinates(0, 1), road.GetNextOnlyDirection(Direction.W));

		// Toggling rebuilds it too: west alone leaves the west slot empty, so slot 0 answers.
		R(2, 1).ToggleDirection(Direction.E);
		Assert.False(R(2, 1).IsDirectionAllowed(Direction.E));
		Assert.Equal(new RoadCoordinates(1, 1), R(2, 1).GetNextOnlyDirection(Direction.W));

		road.UnsetDirection(Direction.W);
		Assert.False(road.isPathable);
		// None has no bits, so it counts as allowed even when no opening is left.
		Assert.True(road.IsDirectionAllowed(Direction.None));
	}

	[Fact]
	public void Road_BarrierIsPlacedAtTheColliderAndRemovedByTheSameName()
	{
		Road road = R(2, 1);
		road.ToggleBarrier(Direction.N);

		Transform barrier = road.transform.Find("BarriersContainer").Find("BarrierN");
		Assert.True(road.HasBarrier(Direction.N));
		// ToggleBarrier creates a BarriersContainer child holding a barrier named by its
		// direction, placed (1, 0.2, -2) from the north collider.
		Assert.Equal(road.northCollider.transform.position + new Vector3(1, 0.2f, -2), barrier.position);

		road.ToggleBarrier(Direction.N);
		Host.Frame();
		Assert.False(road.HasBarrier(Direction.N));
		Assert.Null(road.barriersContainer.Find("BarrierN"));
	}

	[Fact]
	public void Road_EqualityComparesCoordinatesTypeAndDirectionsOnly()
	{
		Road twin = Add("Road1 twin", 2, 1, Direction.E | Direction.W);
		twin.barriersPlacenent = Direction.S;
		Assert.True(twin.isStraight);

		Assert.True(twin == R(2, 1));
		Assert.True(twin.Equals((object)R(2, 1)));
		// R(3,1) differs in coordinates, so == gives false; two null Road references compare equal
		// through the operator.
		Assert.False(R(3, 1) == R(2, 1));
		Assert.False(twin.Equals((Road)null));
		Assert.False(twin.Equals("road"));
		Assert.True((Road)null == (Road)null);
	}

	[Fact]
	public void Road_CoinIsSpawnedBesideTheCentre()
	{
		Assert.True(R(2, 1).GenerateCoin());

		Coin coin = Object.FindObjectOfType<Coin>();
		Assert.Same(R(2, 1), coin.RoadReference);
		// The coin sits 0.2 above the centre of (2,1) at (12, 0, 0) and 1.5 units to one side
		// along z, so only the size of the z offset is checked.
		Vector3 offset = coin.transform.position - new Vector3(12, 0.2f, 0);
		Assert.Equal(1.5f, Mathf.Abs(offset.z));
		Assert.Equal(0f, offset.x);
	}

	[Fact]
	public void Road_SpawningRules()
	{
		// Nothing on the car's road.
		Assert.False(R(5, 1).GenerateCoin());
		Assert.False(R(5, 1).GenerateChest());
		Assert.False(R(5, 1).GenerateObstacle());
		// No obstacle on a crossroad or just behind one; east-west obstacles are turned.
		Assert.False(R(4, 1).GenerateObstacle());
		// (4,2) lies directly south of the crossroad (4,1).
		Assert.False(R(4, 2).GenerateObstacle());
		Assert.True(R(2, 1).GenerateObstacle());
		Assert.True(R(2, 1).hasObstacle);
		// (2,1) runs east-west, so its obstacle is turned 90 degrees about y.
		Assert.Equal(90f, Object.FindObjectOfType<Obstacle>().transform.eulerAngles.y, 3);
		R(2, 1).DestroyObstacle();
		Assert.Null(Object.FindObjectOfType<Obstacle>());
		// Barrels only where stopping is allowed: straight pathable roads.
		Assert.False(R(4, 1).GenerateBarrel());
		Assert.True(R(3, 1).GenerateBarrel());
		Assert.Same(R(3, 1), Object.FindObjectOfType<WaterBarrel>().roadReference);
		// Chests on east-west roads face along it.
		Assert.True(R(3, 1).GenerateChest());
		// On east-west (3,1) the chest is tilted 270 degrees about x.
		Assert.Equal(new Vector3(270, 0, 0), Object.FindObjectOfType<Chest>().transform.eulerAngles);
	}

	// --- RoadCoordinates ---

	[Fact]
	public void RoadCoordinates_NorthLowersY()
	{
		Assert.Equal(new RoadCoordinates(3, 4), RoadCoordinates.GetCoordinatesWithShiftAtOne(new RoadCoordinates(3, 5), Direction.N));
	}

	[Fact]
	public void RoadCoordinates_ShiftAndEqualityRules()
	{
		var origin = new RoadCoordinates(3, 5);
		Assert.Equal(new RoadCoordinates(4, 5), RoadCoordinates.GetCoordinatesWithShiftAtOne(origin, Direction.E));
		Assert.Equal(new RoadCoordinates(3, 6), RoadCoordinates.GetCoordinatesWithShiftAtOne(origin, Direction.S));
		Assert.Equal(new RoadCoordinates(2, 5), RoadCoordinates.GetCoordinatesWithShiftAtOne(origin, Direction.W));
		RoadCoordinates same = RoadCoordinates.GetCoordinatesWithShiftAtOne(origin, Direction.None);
		Assert.True(same == origin);
		// None leaves the values unchanged but still returns a new object, equal by == yet a
		// different instance.
		Assert.NotSame(origin, same);

		Assert.False(origin == null);
		Assert.False(origin.Equals((object)"(3, 5)"));
		// zero yields a fresh instance on each read.
		Assert.NotSame(RoadCoordinates.zero, RoadCoordinates.zero);
		// The hash ignores which value is x and which is y, so swapped pairs share a hash.
		Assert.Equal(new RoadCoordinates(1, 2).GetHashCode(), new RoadCoordinates(2, 1).GetHashCode());
		Assert.Equal("(3, 5)", origin.ToString());
	}

	// --- Curver, Triple ---

	[Fact]
	public void Curver_KeepsTheEndsAndSamplesPointsTimesSmoothness()
	{
		var points = new[] { Vector3.zero, new Vector3(0, 2, 0), new Vector3(2, 0, 0), new Vector3(2, 2, 0) };
		Vector3[] curve = Curver.MakeSmoothCurve(points, 2);
		// Four points at smoothness 2 give 4 x 2 = 8 samples, and the first and last samples equal
		// the end points.
		Assert.Equal(8, curve.Length);
		Assert.Equal(points[0], curve[0]);
		Assert.Equal(points[3], curve[7]);
	}

	[Fact]
	public void Curver_MiddlePointsPullWithoutBeingPassedAndSmoothnessIsAtLeastOne()
	{
		var points = new[] { Vector3.zero, new Vector3(0, 2, 0), new Vector3(2, 0, 0) };
		Vector3[] curve = Curver.MakeSmoothCurve(points, 0.2f);
		Assert.Equal(3, curve.Length);
		// Smoothness 0.2 acts as 1, which gives 3 samples. The middle one, (0.5, 1, 0), equals
		// 0.25 p0 + 0.5 p1 + 0.25 p2, the halfway point of a Bezier curve over the three points,
		// rather than p1 itself.
		Assert.Equal(new Vector3(0.5f, 1, 0), curve[1]);
	}

	[Fact]
	public void Triple_StartsUnsureAndTakesABool()
	{
		Assert.True(new Triple().unsure);
		Assert.Equal("Yes", new Triple(true).ToString());
		Assert.Equal("No", new Triple(false).ToString());
	}

	[Fact]
	public void Triple_SettingRulesAndEquality()
	{
		// Trace: clearing yes on a Yes leaves Unsure, setting no gives No, clearing no returns to
		// Unsure, and setting unsure after yes clears both yes and no.
		var t = new Triple(true) { yes = false };
		Assert.Equal("Unsure", t.ToString());
		t.no = true;
		Assert.True(t == Triple.No);
		t.no = false;
		Assert.True(t.unsure);
		t.yes = true;
		t.unsure = true;
		Assert.False(t.yes || t.no);

		// Yes builds a new object on each read, so equality and the hash go by value, which is
		// what lets the HashSet find it.
		Assert.NotSame(Triple.Yes, Triple.Yes);
		Assert.True(Triple.Yes.Equals((object)Triple.Yes));
		Assert.False(Triple.Yes.Equals((Triple)null));
		Assert.False(Triple.Yes.Equals((object)true));
		Assert.True(Triple.Unsure != Triple.Yes);
		Assert.Contains(Triple.Yes, new HashSet<Triple> { Triple.Yes });
		// Setting no on a Yes clears yes, so its hash matches No's.
		Assert.Equal(Triple.No.GetHashCode(), new Triple(true) { no = true }.GetHashCode());
	}

	// --- RoadTrigger ---

	[Theory]
	[InlineData("TriggerNorth", Direction.N)]
	[InlineData("TriggerEast", Direction.E)]
	[InlineData("TriggerSouth", Direction.S)]
	[InlineData("Trigger", Direction.W)]
	public void RoadTrigger_DirectionComesFromTheName(string name, Direction direction)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		// The preset N | S is set while the object is inactive and is replaced on activation by
		// the direction the name gives; a name with no direction word gives W.
		go.AddComponent<RoadTrigger>().directionOfTrigger = Direction.N | Direction.S;
		go.SetActive(true);
		Assert.Equal(direction, go.GetComponent<RoadTrigger>().directionOfTrigger);
	}

	// --- Walk ---

	Walk MakeWalker()
	{
		var go = new GameObject("Walker");
		go.transform.position = new Vector3(0, 1, 0);
		go.SetActive(false);
		// The object is inactive while the skeleton data asset is set, and Walk is added only
		// after activation.
		go.AddComponent<SkeletonAnimation>().skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
		go.SetActive(true);
		var walk = go.AddComponent<Walk>();
		walk.startRoad = R(2, 1);
		walk.positionOnRoad = Direction.S;
		// At speed 1000 one update covers a whole stretch of pavement, so each call ends at a
		// turning point.
		walk.movingSpeed = 1000;
		return walk;
	}

	[Fact]
	public void Walk_PacesThePavementBetweenSideStreetAndStreetEnd()
	{
		Walk walk = MakeWalker();
		walk.InitComponent();

		Vector3 p = walk.transform.position;
		// East the side street at (4,2) stops it on (3,1); west it stops on (2,1), as (1,1) has no
		// west opening.
		Assert.InRange(p.x, 12, 24);
		Assert.InRange(p.z, -4.5f, -3.5f);
		Assert.Equal(1f, p.y);

		// A frame advances time before the updates. The walker reaches the east end at x 24 with
		// flipX set, then turns back to x 12.
		Host.Frame();
		walk.UpdateComponent();
		Assert.Equal(24f, walk.transform.position.x, 3);
		Assert.True(walk.GetComponent<SkeletonAnimation>().skeleton.flipX);
		walk.UpdateComponent();
		Assert.Equal(12f, walk.transform.position.x, 3);
		Assert.False(walk.GetComponent<SkeletonAnimation>().skeleton.flipX);
	}

	[Fact]
	public void Walk_StandsStillUntilInitialised()
	{
		Walk walk = MakeWalker();
		Host.Frame();
		// Without InitComponent the update leaves the walker at its start, (0, 1, 0).
		walk.UpdateComponent();
		Assert.Equal(new Vector3(0, 1, 0), walk.transform.position);
	}

	// --- Camera target ---

	CameraTarget MakeCameraTarget()
	{
		var cameraObject = new GameObject("Camera");
		cameraObject.SetActive(false);
		CameraController.instance = cameraObject.AddComponent<CameraController>();
		// The camera object stays inactive. The target uses cameraOffsetCity (0, 10, -10), and the
		// northbound car's lane value is 5.
		CameraController.instance.cameraOffsetCity = new Vector3(0, 10, -10);
		car.movingDirection = Direction.N;
		car.roadConstantValue = 5;
		var target = new GameObject("CameraTarget").AddComponent<CameraTarget>();
		target.carTransform = car.transform;
		target.carController = car;
		return target;
	}

	[Fact]
	public void CameraTarget_FollowsTheCarPinnedToTheLane()
	{
		CameraTarget target = MakeCameraTarget();
		Host.Frame();
		// The car sits at the origin, so the target is car plus offset, with x pinned to the lane
		// value 5.
		Assert.Equal(new Vector3(5, 10, -10), target.transform.position);
	}

	[Fact]
	public void CameraTarget_EasingAndEnableRules()
	{
		CameraTarget target = MakeCameraTarget();
		Host.Frame();

		// After a turn the lane value is eased 20% a frame from where the anchor was.
		car.roadConstantValue = 0;
		target.TurnToMoveChange();
		Host.Frame();
		// The anchor moves 20% of the way from 5 toward 0: 5 + (0 - 5) x 0.2 = 4.
		Assert.Equal(4f, target.transform.position.x, 3);

		// Off the city grid the anchor trails the target by 20% a frame.
		car.state = CarController.State.MovingHighway;
		car.transform.position = new Vector3(0, 0, 100);
		Host.Frame();
		// Each axis moves 20% of the way toward car plus offset, (0, 10, 90): x goes 4 - 0.8 = 3.2
		// and z goes -10 + 100 x 0.2 = 10.
		Assert.Equal(new Vector3(3.2f, 10, 10), target.transform.position);

		// Disabled it stays; enabled again it snaps.
		target.Enable = false;
		Host.Frame();
		Assert.Equal(new Vector3(3.2f, 10, 10), target.transform.position);
		target.Enable = true;
		// Re-enabling snaps straight to car plus offset, (0, 10, 90).
		Assert.Equal(new Vector3(0, 10, 90), target.transform.position);

		// LerpOffset eases the offset to (0, 20, 0) over 0.5 s, and one second of frames lets it
		// arrive.
		target.LerpOffset(new Vector3(0, 20, 0), 0.5f);
		Host.Run(1);
		Assert.Equal(new Vector3(0, 20, 0), target.Offset);
	}
}
