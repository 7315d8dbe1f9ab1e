using UnityEngine;

/// <summary>
/// A house that can burn in the fire-fight mission: the road in front of it and its fire.
/// </summary>
public class HouseWithFire : MonoBehaviour
{
	public Road houseRoad;
	/// <summary>
	/// The flames; FireMissionController shows them and scales them with the fire's strength.
	/// </summary>
	public GameObject fire;
}
