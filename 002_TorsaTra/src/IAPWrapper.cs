/*
 * Exposes three public static purchase calls, for consumable, non-consumable and subscription
 * items, each forwarding directly to its matching private static method.
 */
using UnityEngine;

public class IAPWrapper : MonoBehaviour
{

static void IAPPurchaseConsumable(){}
static void IAPPurchaseNonConsumable(){}
static void IAPPurchaseSubscription(){}

public static void PurchaseConsumable()
{
    IAPPurchaseConsumable();
}
public static void PurchaseNonConsumable()
{
    IAPPurchaseNonConsumable();
}
public static void PurchaseSubscription()
{
    IAPPurchaseSubscription();
}
}
