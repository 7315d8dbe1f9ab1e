// Stand-in for the in-app billing service: nothing is ever paid; only SimulatePurchase, called by a
// test itself, reports a purchase.
using System;
using UnityEngine;

namespace OBTAVEL.IAP
{
	// What was bought: product is the name of an OBTAVEL.IAP.Products value (that enum lives in
	// the game's assembly), amount how many of it.
	public class ProductProperties
	{
		public string product;
		public int amount;

		public ProductProperties(string product, int amount)
		{
			this.product = product;
			this.amount = amount;
		}
	}

	public abstract class BillingManagerBase
	{
		public static event Action<ProductProperties> OnPurchaseSucceded;

		// A new run of the application starts with no subscribers.
		static BillingManagerBase() { Host.OnReset += () => OnPurchaseSucceded = null; }

		public static void SimulatePurchase(ProductProperties properties)
		{
			Debug.Log("Billing: purchased " + properties.amount + " x " + properties.product);
			if (OnPurchaseSucceded != null)
				OnPurchaseSucceded(properties);
		}
	}
}
