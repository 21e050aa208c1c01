// Stand-in for the app store's billing service: no store exists here, so every purchase comes
// back unpaid.
using UnityEngine;

public static class Store
{
    public static bool Purchase(string productId)
    {
        Debug.Log("Store: " + productId + " was not paid");
        return false;
    }
}
