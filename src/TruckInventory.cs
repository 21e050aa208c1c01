using System;

/// <summary>
/// One truck of the player's; _isselected flags the one driven.
/// </summary>
[Serializable]
public class TruckInventory
{
    public int _truckId;
    public int _wheelId;
    public bool _isselected;
}
