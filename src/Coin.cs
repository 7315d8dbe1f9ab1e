/*
 * A pickable coin on a road. A player pickup notifies CoinsManager as a group or single coin,
 * plays a sound, and sends a UI coin to the counter that adds one coin on arrival. Any other
 * pickup only fires the animation trigger. DisableCoin spawns a particle, reports single coins to
 * SpawnController, resets the type to Single and deactivates the coin.
 */
using Game;
using UnityEngine;

public class Coin : MonoBehaviour, IPickable
{
    [Header("References")]
    public Animator animatorRef;
    public Transform coinModelRef;

    [HideInInspector]
    public Road RoadReference;

    Pool uiCoinsPool;
    Pool coinsPickUpParticle;

    CoinType type;

    int pickUpParameter;

    public System.Action OnCoinPicked;

    void Awake()
    {
        pickUpParameter = Animator.StringToHash("pickUp");
        type = CoinType.Single;
    }

    private void Start()
    {
        uiCoinsPool = PoolManager.GetPoolByName("CoinsUI");
        coinsPickUpParticle = PoolManager.GetPoolByName("CoinPickUpParticle");
    }

    private enum CoinType
    {
        Single,
        Group
    }

    public void SetAsGroupCoin()
    {
        type = CoinType.Group;
    }

    private void OnEnable()
    {
        var currentState = animatorRef.GetCurrentAnimatorStateInfo(0);
        // Restarts the current state at a random offset, so coins enabled together do not animate
        // in step.
        animatorRef.Play(currentState.fullPathHash, -1, Random.Range(0f, currentState.length));
    }

    public void PickUp(bool pickedByPlayer)
    {
        // Ignores a second pickup of a coin that is already deactivated.
        if (!gameObject.activeSelf)
            return;
        if (pickedByPlayer)
        {
            if (type == CoinType.Group)
                CoinsManager.instance.OnGroupCoinPicked();
            else
                CoinsManager.instance.CheckCoinsPicking();
            Game.AudioHandler.PlayCoinSound();
            DisableCoin(pickedByPlayer);
        }
        else
            animatorRef.SetTrigger(pickUpParameter);
    }

    public void DisableCoinEvent()
    {
        DisableCoin(false);
    }

    private void DisableCoin(bool pickedByPlayer)
    {
        if (pickedByPlayer)
        {
            // Covers a pickup that happens before Start has fetched the pools.
            if (uiCoinsPool == null)
                uiCoinsPool = PoolManager.GetPoolByName("CoinsUI");
            uiCoinsPool.GetPooledObject(Camera.main.WorldToScreenPoint(coinModelRef.position), true).GetComponent<CoinUI>().MoveToCoinsUI(() => { CoinsManager.instance.AddSomeCoins(1); Game.AudioHandler.PlayCoinSound2(); });
        }
        // The pool is fetched here for the same reason as uiCoinsPool above.
        if (coinsPickUpParticle == null)
            coinsPickUpParticle = PoolManager.GetPoolByName("CoinPickUpParticle");
        coinsPickUpParticle.GetPooledObject(transform.position, true);
        // Group coins are not reported to SpawnController.
        if(type == CoinType.Single)
            SpawnController.instance.OnCoinPickedUp(RoadReference);
        // Resetting the type means a reused coin counts as single unless SetAsGroupCoin is called
        // again.
        type = CoinType.Single;
        gameObject.SetActive(false);
    }
}
