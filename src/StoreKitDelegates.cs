/*
 * Delegate signatures for store callbacks; most receive a product identifier, both failure
 * callbacks carry an error message, and restore completion takes no arguments.
 */
using UnityEngine;

public delegate void ProductsLoadedEventHandler (StoreKitProduct[] products);
public delegate void TransactionPurchasedEventHandler (string productIdentifier);
public delegate void TransactionFailedEventHandler (string productIdentifier, string errorMessage);
public delegate void TransactionCancelledEventHandler (string productIdentifier);
public delegate void TransactionRestoredEventHandler (string productIdentifier);
public delegate void RestoreCompletedEventHandler ();
public delegate void RestoreFailedEventHandler (string errorMessage);
