/*
 * Answers purchase questions from PlayerPrefs keys, where a key that exists means the item is
 * owned. It also shows truck and wheel models, either one picked by index or the one saved as
 * selected in DataController's list.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Answers from what the player has bought and shows the truck and wheel models.
/// </summary>
public class TruckShop : MonoSingleton<TruckShop>
{
    public enum UnlockItems
    {
        RPM,
        FinalGearRatio,
        ShiftDuration,
        ShiftUpRPM
    }

    public Text PartName;
    public GameObject[] Trucks;
    public GameObject[] Wheels;

    public bool FirstTruckBuy()
    {
        return PlayerPrefs.HasKey("FirstTruckBuy");
    }

    public bool Check3Trucks()
    {
        return PlayerPrefs.HasKey("ThreeTrucks");
    }

    public bool IsSuspensionAvailabke()
    {
        return PlayerPrefs.HasKey("Suspension");
    }

    public bool UnlockGarageItems(UnlockItems item)
    {
        return PlayerPrefs.HasKey(item.ToString());
    }

    public void DisableAllTrucks()
    {
        foreach (GameObject truck in Trucks)
        {
            truck.SetActive(false);
        }
    }

    public void CheckTruckBought()
    {
        // Only turns the selected truck on and leaves others as they were, so DisableAllTrucks
        // must come first to show it alone; alice's truck 1 lights Trucks[1].
        Trucks[SelectedTruck()._truckId].SetActive(true);
    }

    public void CheckWheel()
    {
        ShowOnly(Wheels, SelectedTruck()._wheelId);
    }

    public void GetTruckInformation(int id)
    {
        ShowOnly(Trucks, id);
    }

    public void GetWheelInformation(int id)
    {
        ShowOnly(Wheels, id);
    }

    private TruckInventory SelectedTruck()
    {
        return MonoSingleton<DataController>.Instance.Truck_data._data.FirstOrDefault(x => x._isselected == true);
    }

    private void ShowOnly(GameObject[] models, int id)
    {
        // An id outside the array, such as -1 or 4 for four trucks, turns every model off.
        for (int i = 0; i < models.Length; i++)
        {
            models[i].SetActive(i == id);
        }
    }
}
