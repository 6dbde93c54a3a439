// Stand-in for the game's own classes that the plug-in reads: the managers, the purchase registry,
// items and their parts, the rooms, and the host-authority check. The scene fills their fields.
using System.Collections.Generic;
using UnityEngine;

public class ItemManager : MonoBehaviour
{
    public static ItemManager instance;
    /// <summary>The purchase registry: every purchased item spawned in the level.</summary>
    public List<ItemAttributes> spawnedItems = new List<ItemAttributes>();

    private void Awake() => instance = this;
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;

    private void Awake() => instance = this;
}

/// <summary>An item asset; its name is the asset name.</summary>
public class Item : Object { }

public class ItemAttributes : MonoBehaviour
{
    public Item item;
    public string instanceName;
    public PhysGrabObject physGrabObject;
}

public class PhysGrabObject : MonoBehaviour { }

public class ValuableObject : MonoBehaviour { }

public class PunManager : MonoBehaviour { }

public class ItemBattery : MonoBehaviour
{
    /// <summary>0 to 100.</summary>
    public float batteryLife;
}

public class RoomVolume : MonoBehaviour
{
    public bool Truck;
}

public class RoomVolumeCheck : MonoBehaviour
{
    public List<RoomVolume> CurrentRooms = new List<RoomVolume>();
}

public static class SemiFunc
{
    /// <summary>A setting: false plays a client in another player's lobby.</summary>
    public static bool masterClientOrSingleplayer = true;

    public static bool IsMasterClientOrSingleplayer() => masterClientOrSingleplayer;
}
