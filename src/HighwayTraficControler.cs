using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The highway's traffic: its cars move while the traffic is enabled.
/// </summary>
public class HighwayTraficControler : MonoBehaviour
{
	public static HighwayTraficControler instance;

	[SerializeField] private List<RepeatableMove> cars = new List<RepeatableMove>();

	private bool isEnabled;

	private void Awake()
	{
		instance = this;
	}

	private void Update()
	{
		if (!isEnabled)
			return;
		foreach (RepeatableMove car in cars)
			car.UpdatePosition();
	}

	/// <summary>
	/// Enabling shows the cars; disabling with hideCars hides them, without it they stay still.
	/// </summary>
	public void SetTraficEnableState(bool enable, bool hideCars)
	{
		isEnabled = enable;
		if (enable || hideCars)
		{
			foreach (RepeatableMove car in cars)
				car.gameObject.SetActive(enable);
		}
	}
}
