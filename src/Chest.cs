/*
 * A pickable chest that, when the player reaches it, rides along with the car, credits its coins
 * at once, plays its pick-up animation and scatters UI coins partway through it. It then
 * deactivates and returns to the pool container. PickUp starts PickUpController, which waits for
 * the PickUp state and launches CoinsSpawn once the clip passes a set fraction. When the clip
 * ends, PickUpController calls DisableChest. OnEnable turns the collider back on each time a
 * pooled chest is reused.
 */
using Game;
using System.Collections;
using UnityEngine;

public class Chest : MonoBehaviour, IPickable
{
    [Header("Settings")]
    public int coinsAmount = 20;
    public float coinsSpawnTime = 0.7f;
    /// <summary>
    /// This is the fraction of the PickUp clip, in normalized time from 0 to 1, after which the
    /// coins burst out.
    /// </summary>
    float coinsSpawnNormilizedTime = 0.375f;

    [Header("References")]
    public Animator animatorRef;
    public Transform chestModelRef;

    [HideInInspector]
    public Road roadReference;

    int pickUpParameter;
    Pool coinsUIPool;
    float openDuration;

    Collider _collider;

    void Awake()
    {        
        pickUpParameter = Animator.StringToHash("pickUp");
        openDuration = OBTAVEL.Utils.GetClipLength(animatorRef, "PickUp");
    }

    void Start()
    {
        coinsUIPool = PoolManager.GetPoolByName("CoinsUI");
    }

    public void PickUp(bool pickedByPlayer)
    {
        if (pickedByPlayer)
        {
            // The collider is switched off first so the chest cannot be picked again while its
            // animation plays.
            _collider.enabled = false;
            if (CarController.instance.movingDirection == Direction.S || CarController.instance.movingDirection == Direction.E)
                transform.eulerAngles += new Vector3(0, 180, 0);
            // Parenting to the car makes the chest move with it during the animation, and
            // DisableChest undoes this.
            transform.SetParent(CarController.instance.transformRef);
            animatorRef.SetTrigger(pickUpParameter);
            // The full amount is credited here. The UI coins launched later pass a null callback,
            // so they add nothing more.
            CoinsManager.instance.AddSomeCoins(coinsAmount);
            SpawnController.instance.OnChestPickedUp(roadReference);
            Game.AudioHandler.PlayCoinsSpendSound();
            StartCoroutine(PickUpController());
        }
    }

    IEnumerator PickUpController()
    {
        bool areCoinsGenerated = false;
        // Waits until the trigger has actually moved the animator into PickUp. Otherwise the loop
        // below would read the previous state's normalized time.
        while (!animatorRef.GetCurrentAnimatorStateInfo(0).IsName("PickUp"))
            yield return null;
        // A normalized time of 1 means one full play of the clip. The flag makes sure coins launch
        // only once, on the first frame past the threshold.
        while(animatorRef.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
        {
            if (!areCoinsGenerated)
            {
                if (animatorRef.GetCurrentAnimatorStateInfo(0).normalizedTime > coinsSpawnNormilizedTime)
                {
                    areCoinsGenerated = true;
                    LaunchCoins();
                }
            }
            yield return null;
        }
        DisableChest();
    }

    public void LaunchCoins()
    {
        StartCoroutine(CoinsSpawn(coinsAmount));
    }

    IEnumerator CoinsSpawn(int coinsAmount)
    {
        int coinsSpawned = 0;
        // For example, 20 coins over 0.7 s gives 0.035 s between spawns. With 0 coins the division
        // gives infinity, but the loop never runs.
        float spawnDelay = coinsSpawnTime / coinsAmount;
        while (coinsSpawned < coinsAmount)
        {
            // Each UI coin appears at the chest's screen position, shifted by -50 to 49 pixels on
            // each axis.
            coinsUIPool.GetPooledObject(Camera.main.WorldToScreenPoint(chestModelRef.position).AddToX(Random.Range(-50, 50)).AddToY(Random.Range(-50, 50)), true).GetComponent<CoinUI>().MoveToCoinsUI(null);
            coinsSpawned++;
            yield return new WaitForSeconds(spawnDelay);
        }
    }

    public void DisableChest()
    {
        gameObject.SetActive(false);
        transform.SetParent(PoolManager.instance.objectsContainer.transform);
    }

    private void OnEnable()
    {
        // The collider is fetched here because PickUp relies on _collider.
        _collider = GetComponent<Collider>();
        _collider.enabled = true;
    }
}
