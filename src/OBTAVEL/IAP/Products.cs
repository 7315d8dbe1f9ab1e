/*
 * In-app product identifiers; Empty, value zero, is the default.
 */
using UnityEngine;


namespace OBTAVEL.IAP
{
    public enum Products
    {
        Empty,
        SKU_ADMOB,
        SKU_COINS
    }
}
