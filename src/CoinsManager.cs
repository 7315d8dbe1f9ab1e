using OBTAVEL;
using OBTAVEL.IAP;
using UnityEngine;

/// <summary>
/// The player's coins, kept in PlayerPrefs, shown on the coins panel. Also lays out the reward
/// coins in front of the car after a mission.
/// </summary>
public class CoinsManager : MonoBehaviour
{
	public static CoinsManager instance;

	private const string CoinsKey = "Coins";

	[SerializeField] private CoinsPanel coinsPanel;
	[SerializeField] private int rewardCoinsAmount = 10;

	private int groupCoinsLeft;

	public int Coins
	{
		get { return PlayerPrefs.GetInt(CoinsKey, 0); }
		private set
		{
			PlayerPrefs.SetInt(CoinsKey, value);
			NextFrameCall.SavePrefs();
		}
	}

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		coinsPanel.UpdateCoinsText(Coins, false);
	}

	public void AddSomeCoins(int amount)
	{
		Coins += amount;
		OnCoinsChanged();
	}

	/// <summary>
	/// The balance does not go below zero.
	/// </summary>
	public void LooseSomeCoins(int amount)
	{
		Coins = Mathf.Max(0, Coins - amount);
		OnCoinsChanged();
	}

	private void OnCoinsChanged()
	{
		coinsPanel.UpdateCoinsText(Coins);
		// Mission panels are coloured by whether the coins cover their price; during a mission they
		// are left alone, since a refreshed panel replays its tip over the mission's voice.
		if (MissionsController.CurrentMission == Mission.None)
			UIManager.instance.UpdateMissionsPanel();
	}

	public void BuyCoins(ProductProperties product)
	{
		if (product.product == Products.SKU_COINS.ToString())
		{
			AddSomeCoins(product.amount);
		}
	}

	public void ShowCoinsPanel()
	{
		coinsPanel.Show();
	}

	public void HideCoinsPanel()
	{
		coinsPanel.Hide();
	}

	/// <summary>
	/// One punch of the coins text for a picked coin, unless the reward loop is playing.
	/// </summary>
	public void CheckCoinsPicking()
	{
		if (groupCoinsLeft == 0)
		{
			coinsPanel.StartCoinsScaleAnimation();
		}
	}

	/// <summary>
	/// Puts reward coins on the roads ahead of the car, one a road (on the highway, one every 12
	/// units straight ahead). The coins text pulses until the last of them is picked.
	/// </summary>
	public void GenerateCoinsInFrontOfCar()
	{
		CarController car = CarController.instance;
		Pool coinsPool = PoolManager.GetPoolByName("Coins");
		Road road = car.currentRoad;
		Direction direction = car.movingDirection;
		groupCoinsLeft = 0;

		for (int i = 1; i <= rewardCoinsAmount; i++)
		{
			Vector3 position;
			if (car.CurrentDriveMode == CarController.DriveMode.City)
			{
				// On along the car's way; a dead end ends the row.
				Direction way = NavigationController.instance.GetWayOn(road, direction);
				if (way == Direction.None || way == CarController.GetOppositeDirection(direction))
					break;
				direction = way;
				road = NavigationController.instance[NavigationController.GetNextRoad(road.coordinates, direction)];
				position = road.transform.position.SetY(0.2f);
			}
			else
			{
				position = car.transformRef.position + car.transformRef.forward * 12 * i;
			}

			Coin coin = coinsPool.GetPooledObject(position, true).GetComponent<Coin>();
			coin.SetAsGroupCoin();
			coin.RoadReference = road;
			groupCoinsLeft++;
		}

		if (groupCoinsLeft > 0)
		{
			coinsPanel.StartCoinsScaleAnimation(true);
		}
	}

	public void OnGroupCoinPicked()
	{
		if (groupCoinsLeft > 0 && --groupCoinsLeft == 0)
		{
			coinsPanel.StopCoinsScaleAnimation();
		}
	}
}
