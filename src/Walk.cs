/*
 * Moves a character back and forth along one side of a straight stretch of road. InitComponent
 * scans the road grid from startRoad in both directions to find the two ends of the stretch. It
 * moves those ends to the chosen side of the road, places the character at a random point between
 * them and turns movement on. UpdateComponent then walks toward the current end each frame,
 * switches ends on arrival and flips the Spine skeleton. CheckRoadSide fills startRoad and
 * positionOnRoad from the nearest road trigger.
 */
using UnityEngine;
using Game;
using Spine.Unity;

public class Walk : MonoBehaviour, IUpdatableComponent
{
    /// <summary>
    /// World units per second, multiplied by Time.deltaTime in UpdateComponent.
    /// </summary>
    public float movingSpeed;

    [Header("References")]
    public Road startRoad;
    /// <summary>
    /// Sets which neighbour row or column must stay empty and the sign of the 4-unit offset; a
    /// value other than N, E, S or W leaves both endpoints at zero.
    /// </summary>
    public Direction positionOnRoad;

    private SkeletonAnimation animationController;

    /// <summary>
    /// Path endpoints: the character walks toward firstPoint with the skeleton unflipped and toward
    /// secondPoint with it flipped.
    /// </summary>
    private Vector3 firstPoint;
    private Vector3 secondPoint;
    private Vector3 targetPoint;
    /// <summary>
    /// False until InitComponent has computed the endpoints, so UpdateComponent does nothing before
    /// then.
    /// </summary>
    private bool movable = false;

    public void InitComponent()
    {
        animationController = transform.GetComponent<SkeletonAnimation>();

        int i = 0;
        // Both endpoints share one offset, so the path stays parallel to the road, 3.5 to 4.5
        // units from the tile centres.
        float randomOffset = UnityEngine.Random.Range(-0.5f, 0.5f);
        if (positionOnRoad == Direction.S)
        {
            // Scan east from the tile after startRoad while the tile on the y+1 side is empty and
            // the current tile allows travel east. The loop stops at the first failing tile, so i
            // - 1 is the last passing tile, or startRoad itself when the first neighbour fails.
            // Example: if x+1 and x+2 pass and x+3 fails, i ends at 3 and firstPoint uses x+2.
            ++i;
            while (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i, startRoad.coordinates.y + 1] == null &&
                NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i, startRoad.coordinates.y].IsDirectionAllowed(Direction.E))
            {
                ++i;
            }
            firstPoint = (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i - 1, startRoad.coordinates.y].transform.position) + new Vector3(0, 0, -4 + randomOffset);

            // The westward scan starts at x-1; i + 1 takes back the final step, so secondPoint is
            // the westmost passing tile.
            i = -1;
            while (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i, startRoad.coordinates.y + 1] == null &&
                NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i, startRoad.coordinates.y].IsDirectionAllowed(Direction.W))
            {
                --i;
            }
            secondPoint = (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i + 1, startRoad.coordinates.y].transform.position) + new Vector3(0, 0, -4 + randomOffset);
        }
        else if (positionOnRoad == Direction.N)
        {
            // Mirror of the S case: it checks the y-1 neighbour and offsets by +4 on z instead of
            // -4.
            ++i;
            while (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i, startRoad.coordinates.y - 1] == null &&
                NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i, startRoad.coordinates.y].IsDirectionAllowed(Direction.E))
            {
                ++i;
            }
            firstPoint = (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i - 1, startRoad.coordinates.y].transform.position) + new Vector3(0, 0, 4 + randomOffset);

            i = -1;
            while (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i, startRoad.coordinates.y - 1] == null &&
                NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i, startRoad.coordinates.y].IsDirectionAllowed(Direction.W))
            {
                --i;
            }
            secondPoint = (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + i + 1, startRoad.coordinates.y].transform.position) + new Vector3(0, 0, 4 + randomOffset);
        }
        else if (positionOnRoad == Direction.E)
        {
            // Scans along y instead of x, checks the x+1 neighbour and offsets on world x.
            ++i;
            while (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + 1, startRoad.coordinates.y + i] == null &&
                NavigationController.instance.roadObjectsMap[startRoad.coordinates.x, startRoad.coordinates.y + i].IsDirectionAllowed(Direction.S))
            {
                ++i;
            }
            firstPoint = (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x, startRoad.coordinates.y + i - 1].transform.position) + new Vector3(4 + randomOffset, 0, 0);

            i = -1;
            while (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x + 1, startRoad.coordinates.y + i] == null &&
                NavigationController.instance.roadObjectsMap[startRoad.coordinates.x, startRoad.coordinates.y + i].IsDirectionAllowed(Direction.N))
            {
                --i;
            }
            secondPoint = (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x, startRoad.coordinates.y + i + 1].transform.position) + new Vector3(4 + randomOffset, 0, 0);
        }
        else if (positionOnRoad == Direction.W)
        {
            // Like E, but checks the x-1 neighbour and offsets by -4 on world x.
            ++i;
            while (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x - 1, startRoad.coordinates.y + i] == null &&
                NavigationController.instance.roadObjectsMap[startRoad.coordinates.x, startRoad.coordinates.y + i].IsDirectionAllowed(Direction.S))
            {
                ++i;
            }
            firstPoint = (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x, startRoad.coordinates.y + i - 1].transform.position) + new Vector3(-4 + randomOffset, 0, 0);

            i = -1;
            while (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x - 1, startRoad.coordinates.y + i] == null &&
                NavigationController.instance.roadObjectsMap[startRoad.coordinates.x, startRoad.coordinates.y + i].IsDirectionAllowed(Direction.N))
            {
                --i;
            }
            secondPoint =  (NavigationController.instance.roadObjectsMap[startRoad.coordinates.x, startRoad.coordinates.y + i + 1].transform.position) + new Vector3(-4 + randomOffset, 0, 0);
        }

        // Keeps the character's own height, so MoveTowards never moves it vertically.
        firstPoint = firstPoint.SetY(transform.position.y);
        secondPoint = secondPoint.SetY(transform.position.y);

        // Starts at a uniformly random fraction of the path; for example, 0.25 puts it a quarter
        // of the way from firstPoint.
        Vector3 randomPointOffset = (secondPoint - firstPoint) * UnityEngine.Random.Range(0.0f, 1.0f);
        transform.position = firstPoint + randomPointOffset;

        // The first leg always heads to firstPoint; the skeleton flip is only set at the first
        // arrival.
        targetPoint = firstPoint;
        this.movable = true;
    }

    private void CheckNextMovePoint()
    {
        targetPoint = targetPoint == firstPoint ? secondPoint : firstPoint;
        animationController.skeleton.flipX = targetPoint == firstPoint ? false : true;
    }

    public void UpdateComponent()
    {
        if (movable == false)
            return;

        transform.position = Vector3.MoveTowards(transform.position, targetPoint, movingSpeed * Time.deltaTime);

        // MoveTowards lands exactly on the target instead of overshooting, so this approximate
        // Vector3 equality fires on arrival.
        if (transform.position == targetPoint)
        {
            CheckNextMovePoint();
        }
    }


    #region Road

    /// <summary>
    /// Runs from the component's Inspector context menu to set startRoad and positionOnRoad from
    /// the scene.
    /// </summary>
    [ContextMenu("CheckRoadSide")]
    private void CheckRoadSide()
    {
        // Half extents of 4 give an 8-unit cube centred on the character.
        Collider[] cols = Physics.OverlapBox(transform.position, new Vector3(4, 4, 4));
        // A large starting value, so the first Road-tagged collider always becomes the closest.
        float minDist = 1e9f;
        RoadTrigger closestRoadTrigger = null;
        foreach (Collider c in cols)
        {
            if (c.tag.Equals("Road") && Vector3.Distance(c.transform.position, transform.position) < minDist)
            {
                minDist = Vector3.Distance(c.transform.position, transform.position);
                closestRoadTrigger = c.GetComponent<RoadTrigger>();
            }
        }

        // With no Road-tagged collider in range, both fields stay unchanged.
        if (closestRoadTrigger != null)
        {
            startRoad = closestRoadTrigger.roadReference;
            if (closestRoadTrigger.name.Contains("North"))
            {
                positionOnRoad = Direction.N;
            }
            else if (closestRoadTrigger.name.Contains("East"))
            {
                positionOnRoad = Direction.E;
            }
            else if (closestRoadTrigger.name.Contains("South"))
            {
                positionOnRoad = Direction.S;
            }
            else
            {
                // Any name without North, East or South falls back to W.
                positionOnRoad = Direction.W;
            }
        }
    }

    #endregion

}
