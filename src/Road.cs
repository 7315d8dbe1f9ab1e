/*
 * Describes one road tile of a grid spaced 12 units apart: its grid coordinates, its allowed
 * travel directions and barriers as direction flags, its type read from the object name, and the
 * pickups and obstacles it spawns from named pools. InitTypes sets the type and fills in unset
 * coordinates from NavigationController's westmost and northmost roads. For non-crossroads it also
 * builds onlyNextDirections, the road reached through one opening when entering by the other, and
 * every direction change reruns it. The Generate methods refuse the road the car is on and report
 * whether they spawned anything.
 */
using UnityEngine;
using Game;

public class Road : MonoBehaviour
{
    /// <summary>
    /// InitTypes never assigns TShaped; any name it does not match becomes Straight.
    /// </summary>
    public enum RoadType
    {
        Crossroad,

        GasStation,

        Straight,

        TShaped,

        Turn,
    }

    [SerializeField]
    public Direction allowedDirections;
    [SerializeField]
    public Direction barriersPlacenent;

    [EnumFlags]
    public CityDistricts roadDistricts;

    public RoadCoordinates coordinates;

    [Header("References")]
    public GameObject barrierPrefab;
    public GameObject directionCollidersPrefab;
    public GameObject northCollider;
    public GameObject eastCollider;
    public GameObject southCollider;
    public GameObject westCollider;

    public Transform directionCollidersContainer;
    public Transform barriersContainer;

    public RoadType type;

    private TextMesh m_visualDebugerObject;

    bool typesInited = false;

    bool isAllowedToStop = false;

    Pool coinsPool;
    Pool chestPool;
    Pool obstaclePool;
    Pool waterBarrelPool;
    Pool moneyBagPool;

    /// <summary>
    /// Indexed by direction slot. For crossroads every entry stays null; for other roads, unused
    /// slots hold RoadCoordinates.zero.
    /// </summary>
    RoadCoordinates[] onlyNextDirections = new RoadCoordinates[4];

    private Collider northColliderComponent;
    private Collider eastColliderComponent;
    private Collider southColliderComponent;
    private Collider westColliderComponent;

    Obstacle obstacleRef;

    /// <summary>
    /// Stays true after DestroyObstacle, which only deactivates the obstacle and keeps the
    /// reference.
    /// </summary>
    public bool hasObstacle { get { return obstacleRef != null; } }

    /// <summary>
    /// Caches the collider components that TurnOffColliders and TurnOnColliders use, so those must
    /// not be called before Start. The obstacle pool is looked up later, on first use.
    /// </summary>
    private void Start()
    {
        InitTypes();
        northColliderComponent = northCollider.GetComponent<Collider>();
        eastColliderComponent = eastCollider.GetComponent<Collider>();
        southColliderComponent = southCollider.GetComponent<Collider>();
        westColliderComponent = westCollider.GetComponent<Collider>();
        coinsPool = PoolManager.GetPoolByName("Coins");
        chestPool = PoolManager.GetPoolByName("Chests");
        waterBarrelPool = PoolManager.GetPoolByName("WaterBarrel");
        moneyBagPool = PoolManager.GetPoolByName("MoneyBag");
    }

    /// <summary>
    /// Every shown caller passes the default overrideInit of true, so the early return never fires
    /// and the type and table are rebuilt on each call.
    /// </summary>
    private void InitTypes(bool overrideInit = true)
    {
        if (typesInited && !overrideInit)
            return;

        // These are substring checks taken in order, so a name containing both Road2 and Road0
        // still becomes Crossroad.
        if (name.Contains("Road2") || name.Contains("Road3"))
            type = Road.RoadType.Crossroad;
        else if (name.Contains("Road0"))
            type = Road.RoadType.GasStation;
        else if (name.Contains("Road4"))
            type = Road.RoadType.Turn;
        else
            type = Road.RoadType.Straight;

        // (0,0) works as the unset marker because computed coordinates start at 1. A road 36 units
        // east of the westmost road gets x = 36 / 12 + 1 = 4, and the northmost row gets y = 1.
        // Each position is cast to int before the difference is taken.
        if (coordinates == RoadCoordinates.zero)
        {
            // save good coordinates init
            var x = ((int)transform.position.x - (int)NavigationController.instance.mostWRoad.transform.position.x) / 12 + 1;
            var y = ((int)NavigationController.instance.mostNRoad.transform.position.z - (int)transform.position.z) / 12 + 1;
            coordinates = new RoadCoordinates(x,y);
        }

        if(type != RoadType.Crossroad)
        {
            for (int i = 0; i < 4; i++)
            {
                onlyNextDirections[i] = RoadCoordinates.zero;
            }

            Direction cDir = Direction.N;

            RoadCoordinates nextDiretion1 = RoadCoordinates.zero;
            RoadCoordinates nextDiretion2 = RoadCoordinates.zero;
            int nextDiretion1Index = 0;
            int nextDiretion2Index = 0;

            // Walks directions by doubling the flag value, starting from N. It records the first
            // two allowed directions, using the loop index as each one's slot, and stops at the
            // second.
            for (int i = 0; i < 4; i++)
            {
                if (IsDirectionAllowed(cDir))
                {
                    if (nextDiretion1 == RoadCoordinates.zero)
                    {
                        nextDiretion1 = NavigationController.GetNextRoad(coordinates, cDir);
                        nextDiretion1Index = i;
                    }
                    else if (nextDiretion2 == RoadCoordinates.zero)
                    {
                        nextDiretion2 = NavigationController.GetNextRoad(coordinates, cDir);
                        nextDiretion2Index = i;
                        break;
                    }
                }
                cDir = (Direction)((int)cDir * 2);
            }

            // The slots are crossed: entering through the second opening yields the road beyond
            // the first, and the reverse. With fewer than two allowed directions the unset indices
            // stay 0, so slot 0 keeps whatever the later write puts there.
            onlyNextDirections[nextDiretion2Index] = nextDiretion1;
            onlyNextDirections[nextDiretion1Index] = nextDiretion2;
        }

        typesInited = true;
    }

    public void TurnOffColliders()
    {
        northColliderComponent.enabled = false;
        eastColliderComponent.enabled = false;
        southColliderComponent.enabled = false;
        westColliderComponent.enabled = false;
    }

    public void TurnOnColliders()
    {
        northColliderComponent.enabled = true;
        eastColliderComponent.enabled = true;
        southColliderComponent.enabled = true;
        westColliderComponent.enabled = true;
    }

    /// <summary>
    /// Adds flags without clearing others. Setting a direction that is already allowed changes
    /// nothing, but InitTypes still reruns.
    /// </summary>
    public void SetDirection(Direction directionToSet)
    {
        allowedDirections = allowedDirections | directionToSet;
        InitTypes();
    }

    public void UnsetDirection(Direction directionToUnset)
    {
        allowedDirections &= ~directionToUnset;
        InitTypes();
    }

    /// <summary>
    /// True only when every bit in directionCheck is set, so a combined mask requires all of its
    /// directions.
    /// </summary>
    public bool IsDirectionAllowed(Direction directionCheck)
    {
        return (allowedDirections & directionCheck) == directionCheck;
    }

    public bool isPathable { get { return !(allowedDirections == Direction.None); } }

    /// <summary>
    /// This is the only type getter that initializes on demand, so it can be read before Start. The
    /// other type getters return the serialized type until InitTypes runs.
    /// </summary>
    public bool isStraight { get { if(!typesInited) InitTypes(); return type == RoadType.Straight; } }

    public bool isCrossRoad { get { return type == RoadType.Crossroad; } }

    public bool isTurn { get { return type == RoadType.Turn; } }
    public bool isGasStation { get { return type == RoadType.GasStation; } }
    public bool IsAllowedToStop { get { return isAllowedToStop; } set { isAllowedToStop = value; } }

    /// <summary>
    /// Halves the direction's flag value, and subtracts one more for W, to reach the slot the
    /// InitTypes loop used. If N is 1, that gives N 0, E 1, S 2 and W 8 / 2 - 1 = 3. A zero entry
    /// falls back to the alternative direction's slot, which is returned even if it is also zero.
    /// </summary>
    public RoadCoordinates GetNextOnlyDirection(Direction currentMovingDirection, Direction alternativeMovingdirection = Direction.None)
    {
        int roadIndex = (int)currentMovingDirection / 2;

        if (currentMovingDirection == Direction.W)
            roadIndex--;

        if(onlyNextDirections[roadIndex] != RoadCoordinates.zero)
            return onlyNextDirections[roadIndex];

        // Если существует альтернативное направление - вторичное к основному - используем его
        roadIndex = (int)alternativeMovingdirection / 2;
        if (alternativeMovingdirection == Direction.W)
            roadIndex--;
        return onlyNextDirections[roadIndex];
    }

    public void ToggleDirection(Direction directionToToggle)
    {
        // Like SetDirection and UnsetDirection, this rebuilds the next-road table.
        allowedDirections ^= directionToToggle;
        InitTypes();
    }

    /// <summary>
    /// The barrier bit is flipped at the end of both branches, so barriersPlacenent follows the
    /// toggle even when no child named Barrier plus the direction was found to destroy.
    /// </summary>
    public void ToggleBarrier(Direction barrierToToggle)
    {
        if (HasBarrier(barrierToToggle)) // delete barrier
        {
            if (barriersContainer == null)
                barriersContainer = transform.Find("BarriersContainer");
            string barrierName = "Barrier" + barrierToToggle.ToString();
            Transform existingBarrier = barriersContainer.Find(barrierName);
            if (existingBarrier != null)
                Destroy(existingBarrier.gameObject);
        }
        else // place barrier
        {
            if (barriersContainer == null)
                barriersContainer = transform.Find("BarriersContainer");

            // The container is looked up by name first. It is created at the road's position only
            // when neither the field nor a matching child exists.
            if (barriersContainer == null)
            {
                barriersContainer = new GameObject().transform;
                barriersContainer.position = transform.position;
                barriersContainer.SetParent(transform);
                barriersContainer.name = "BarriersContainer";
            }

            Transform t = northCollider.transform;
            Vector3 pos = t.position;

            // Each barrier is offset from its side's collider and takes that collider's rotation.
            // Any value other than the four single directions keeps the north collider's position
            // with no offset.
            switch (barrierToToggle)
            {
                case Direction.N:
                    t = northCollider.transform;
                    pos = t.position;
                    pos += new Vector3(1.0f, 0.2f, -2.0f);
                    break;
                case Direction.E:
                    t = eastCollider.transform;
                    pos = t.position;
                    pos += new Vector3(-2.0f, 0.2f, -1.0f);
                    break;
                case Direction.S:
                    t = southCollider.transform;
                    pos = t.position;
                    pos += new Vector3(1.0f, 0.2f, 2.0f);
                    break;
                case Direction.W:
                    t = westCollider.transform;
                    pos = t.position;
                    pos += new Vector3(2.0f, 0.2f, -1.0f);
                    break;
            }

            GameObject go = Instantiate(barrierPrefab, pos, t.rotation);
            go.transform.SetParent(barriersContainer);
            go.name = "Barrier" + barrierToToggle.ToString();
        }
        barriersPlacenent = barriersPlacenent ^ barrierToToggle;
    }

    /// <summary>
    /// Uses the same all-bits rule as IsDirectionAllowed.
    /// </summary>
    public bool HasBarrier(Direction barrierToCheck)
    {
        return (barriersPlacenent & barrierToCheck) == barrierToCheck;
    }

    /// <summary>
    /// Falls back to the north collider for any value other than the four single directions.
    /// </summary>
    public GameObject GetColliderOnDirection(Direction direction)
    {
        switch (direction)
        {
            case Direction.N: return northCollider;
            case Direction.E: return eastCollider;
            case Direction.S: return southCollider;
            case Direction.W: return westCollider;
            default: return northCollider;
        }
    }

    /// <summary>
    /// Offsets the coin ±1.5 on X for a north–south road and on Z for an east–west one. A road that
    /// allows both axes gets both offsets, so the coin lands diagonally from the centre. The coin
    /// keeps a reference back to this road.
    /// </summary>
    public bool GenerateCoin()
    {
        if (CarController.instance.currentRoad == this)
            return false;

        if (coinsPool == null)
            coinsPool = PoolManager.GetPoolByName("Coins");

        Vector3 coinDirection = new Vector3();

        if (IsDirectionAllowed(Direction.N) || IsDirectionAllowed(Direction.S))
            coinDirection = coinDirection.SetX(Random.Range(0, 2) == 0? -1.5f : 1.5f);

        if (IsDirectionAllowed(Direction.W) || IsDirectionAllowed(Direction.E))
            coinDirection = coinDirection.SetZ(Random.Range(0, 2) == 0 ? -1.5f : 1.5f);

        GameObject coin = coinsPool.GetPooledObject(transform.position.SetY(0.2f) + coinDirection, true);
        coin.GetComponent<Coin>().RoadReference = this;

        return true;
    }

    public bool GenerateObstacle()
    {
        if (CarController.instance.currentRoad == this || type == RoadType.Crossroad)
            return false;

        // look for crossroad backward
        NavigationController nav = NavigationController.instance;

        // Only the first allowed direction in N, E, S, W order is checked. Its neighbour must not
        // be a crossroad, found at N y-1, E x+1, S y+1 or W x-1, the same offsets
        // GetCoordinatesWithShiftAtOne uses.
        if (IsDirectionAllowed(Direction.N))
        {
            if (nav[new RoadCoordinates(coordinates.x, coordinates.y-1)].isCrossRoad)
                return false;
        }
        else if (IsDirectionAllowed(Direction.E))
        {
            if (nav[new RoadCoordinates(coordinates.x+1, coordinates.y)].isCrossRoad)
                return false;
        }
        else if (IsDirectionAllowed(Direction.S))
        {
            if (nav[new RoadCoordinates(coordinates.x, coordinates.y + 1)].isCrossRoad)
                return false;
        }
        else if (IsDirectionAllowed(Direction.W))
        {
            if (nav[new RoadCoordinates(coordinates.x-1, coordinates.y)].isCrossRoad)
                return false;
        }

        if (obstaclePool == null)
            obstaclePool = PoolManager.GetPoolByName("Obstacle");

        GameObject obstacle = obstaclePool.GetPooledObject(transform.position.SetY(0.2f), true);
        obstacleRef = obstacle.GetComponent<Obstacle>();
        obstacle.GetComponent<Obstacle>().Initialize();

        // Turns the whole obstacle 90 degrees about Y on roads allowing E or W, and resets it to
        // zero otherwise, since a reused pooled object keeps its previous rotation.
        if (IsDirectionAllowed(Direction.E) || IsDirectionAllowed(Direction.W))
            obstacle.transform.eulerAngles = new Vector3(0, 90, 0);
        else
            obstacle.transform.eulerAngles = Vector3.zero;

        return true;
    }

    /// <summary>
    /// Barrels only go where isAllowedToStop was set through IsAllowedToStop. They use the same
    /// ±1.5 side offsets as coins.
    /// </summary>
    public bool GenerateBarrel()
    {
        if (CarController.instance.currentRoad == this || !isAllowedToStop)
            return false;

        if (waterBarrelPool == null)
            waterBarrelPool = PoolManager.GetPoolByName("WaterBarrel");


        Vector3 barrelPosition = new Vector3();

        if (IsDirectionAllowed(Direction.N) || IsDirectionAllowed(Direction.S))
            barrelPosition = barrelPosition.SetX(Random.Range(0, 2) == 0 ? -1.5f : 1.5f);

        if (IsDirectionAllowed(Direction.W) || IsDirectionAllowed(Direction.E))
            barrelPosition = barrelPosition.SetZ(Random.Range(0, 2) == 0 ? -1.5f : 1.5f);

        GameObject barrel = waterBarrelPool.GetPooledObject(transform.position.SetY(0.2f) + barrelPosition, true);
        barrel.GetComponent<WaterBarrel>().roadReference = this;

        return true;
    }

    public void DestroyObstacle()
    {
        if(obstacleRef != null)
            obstacleRef.gameObject.SetActive(false);
    }

    public bool GenerateChest()
    {
        if (CarController.instance.currentRoad == this)
            return false;

        if (chestPool == null)
            chestPool = PoolManager.GetPoolByName("Chests");

        Vector3 chestPosition = new Vector3();
        Vector3 chestRotation = new Vector3();

        // The chest's rotation follows the last matching axis, so a road allowing both axes gets
        // the east–west rotation of (270, 0, 0).
        if (IsDirectionAllowed(Direction.N) || IsDirectionAllowed(Direction.S))
        {
            chestPosition = chestPosition.SetX(Random.Range(0, 2) == 0 ? -1.5f : 1.5f);
            chestRotation = new Vector3(270, 90, 0);
        }

        if (IsDirectionAllowed(Direction.W) || IsDirectionAllowed(Direction.E))
        {
            chestPosition = chestPosition.SetZ(Random.Range(0, 2) == 0 ? -1.5f : 1.5f);
            chestRotation = new Vector3(270, 0, 0);
        }

        GameObject chest = chestPool.GetPooledObject(transform.position.SetY(0.2f) + chestPosition, true);
        chest.GetComponent<Chest>().roadReference = this;
        chest.transform.eulerAngles = chestRotation;

        return true;
    }

    /// <summary>
    /// Compares only coordinates, type and allowed directions, so two separate Road objects with
    /// the same values are equal.
    /// </summary>
    public override bool Equals(System.Object obj)
    {
        if (obj == null)
            return false;

        Road r = obj as Road;
        if ((System.Object)r == null)
            return false;

        return (coordinates == r.coordinates) && (type == r.type) && (allowedDirections == r.allowedDirections);
    }

    public bool Equals(Road r)
    {
        if ((object)r == null)
            return false;

        return (coordinates == r.coordinates) && (type == r.type) && (allowedDirections == r.allowedDirections);
    }

    /// <summary>
    /// Replaces UnityEngine.Object's operator for Road operands, so a destroyed Road is equal to
    /// null here only when the reference itself is null.
    /// </summary>
    public static bool operator == (Road a, Road b)
    {
        if (object.ReferenceEquals(a, b))
            return true;

        if (((object)a == null) || ((object)b == null))
            return false;

        return a.coordinates == b.coordinates && a.type == b.type && a.allowedDirections == b.allowedDirections;
    }

    public static bool operator != (Road a, Road b)
    {
        return !(a == b);
    }

    public override int GetHashCode()
    {
        return coordinates.GetHashCode() ^ type.GetHashCode() ^ allowedDirections.GetHashCode() ^ barriersPlacenent.GetHashCode() ^ name.GetHashCode();
    }
}



/// <summary>
/// Grid cell with value equality. x grows eastward, and y grows as world z falls, as InitTypes and
/// the shift offsets below show.
/// </summary>
[System.Serializable]
public class RoadCoordinates
{
    public int x;
    public int y;

    public RoadCoordinates()
    {
        x = 0;
        y = 0;
    }

    public RoadCoordinates(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }

    public override bool Equals(System.Object obj)
    {
        RoadCoordinates p = obj as RoadCoordinates;
        if ((System.Object)p == null)
            return false;
        return (x == p.x) && (y == p.y);
    }

    public bool Equals(RoadCoordinates p)
    {
        if ((object)p == null)
            return false;
        return (x == p.x) && (y == p.y);
    }

    public static bool operator == (RoadCoordinates a, RoadCoordinates b)
    {
        if (object.ReferenceEquals(a, b))
            return true;

        if (((object)a == null) || ((object)b == null))
            return false;

        return (a.x == b.x) && (a.y == b.y);
    }

    public static bool operator !=(RoadCoordinates a, RoadCoordinates b)
    {
        return !(a == b);
    }

    /// <summary>
    /// Returns a fresh instance on each call, so compare with == or Equals; changing the result
    /// affects no other zero.
    /// </summary>
    public static RoadCoordinates zero { get { return new RoadCoordinates(0,0); } }

    /// <summary>
    /// XOR of both fields, so (1,2) and (2,1) share a hash while Equals still tells them apart.
    /// </summary>
    public override int GetHashCode()
    {
        return x.GetHashCode() ^ y.GetHashCode();
    }

    /// <summary>
    /// Copies origin and moves it one cell: N lowers y, S raises it, E raises x and W lowers it.
    /// Any other value returns an unshifted copy, and every call is logged.
    /// </summary>
    public static RoadCoordinates GetCoordinatesWithShiftAtOne(RoadCoordinates origin, Direction directionToShift)
    {
        RoadCoordinates result = new RoadCoordinates(origin.x, origin.y);
        if (directionToShift == Direction.N)
            result.y--;
        else if (directionToShift == Direction.E)
            result.x++;
        else if (directionToShift == Direction.S)
            result.y++;
        else if (directionToShift == Direction.W)
            result.x--;

        Debug.Log("$$$$$ ask: " + origin + "  dir: " + directionToShift + "   result: " + result);
        return result;
    }
}
