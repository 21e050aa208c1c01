/*
 * Holds the player's owned trucks in a serializable list; TruckShop reads the selected one through
 * Instance.
 */
using System;
using System.Collections.Generic;

public class DataController : MonoSingleton<DataController>
{
    [Serializable]
    public class TruckData
    {
        public List<TruckInventory> _data = new List<TruckInventory>();
    }

    public TruckData Truck_data = new TruckData();
}
