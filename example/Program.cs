// The host's part, and no more: the mod loader loads the plug-in, the engine plays frames, and
// the game lays out two levels with a truck and purchased items. Every result shown comes from
// the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using BepInEx;
using TruckDecoratorMod;
using UnityEngine;

// Deleting the folder first means no layout or log from an earlier run can be read back.
string root = Path.Combine(Path.GetTempPath(), "truckdecorator-example", "BepInEx");
if (Directory.Exists(root)) Directory.Delete(root, true);
// Set before the plug-in is created below, because its save file is read from under this folder.
Paths.ConfigPath = Path.Combine(root, "config");
Console.WriteLine("Config folder: " + Paths.ConfigPath);

// The managers must exist before any item spawns, since SpawnItem registers each item through
// ItemManager.instance.
var managers = new GameObject("Managers");
managers.AddComponent<StatsManager>();
managers.AddComponent<ItemManager>();
new GameObject("BepInEx_Manager").AddComponent<TruckDecoratorPlugin>();

// The two crates share one asset, so only their instance names tell them apart.
var crate = new Item { name = "Crate" };
var flashlight = new Item { name = "Flashlight" };
var vase = new Item { name = "Vase" };
var lamp = new Item { name = "Lamp" };

Console.WriteLine("\n== Level 1 ==");
RoomVolume truck = SpawnTruck(new Vector3(10, 0, 5), Quaternion.identity);
// With the truck unturned at (10, 0, 5), its 4 × 3 × 8 box spans x 8 to 12, y -1.5 to 1.5 and z 1
// to 9. The crates, flashlight and vase lie inside it; the lamp at (30, 0, 30) does not.
var items = new List<ItemAttributes>
{
    SpawnItem(crate, "Crate 1", new Vector3(9, 0.5f, 3), new Quaternion(0, 0.3826834f, 0, 0.9238795f)),
    SpawnItem(crate, "Crate 2", new Vector3(11, 0.5f, 3), Quaternion.identity),
    SpawnItem(flashlight, "Flashlight 1", new Vector3(10, 1, 7), new Quaternion(0.7071068f, 0, 0, 0.7071068f)),
    SpawnItem(vase, "Vase 1", new Vector3(10, 0.5f, 5), Quaternion.identity),
    SpawnItem(lamp, "Lamp 1", new Vector3(30, 0, 30), Quaternion.identity),
};
items[2].gameObject.AddComponent<ItemBattery>().batteryLife = 73.4f;
// Marked as a valuable; in SaveTests an item like this inside the truck is left out of the layout.
items[3].gameObject.AddComponent<ValuableObject>();

// 30 frames, so the plug-in can find the truck and draw its panel.
Engine.Run(3);
Console.WriteLine("Panel:\n  " + string.Join("\n  ", Engine.Drawn));
// Reads the Rect from a line such as "Button (1650, 36, 250, 42) SAVE TRUCK LAYOUT". The click
// below then lands at its centre, 1650 + 125 = 1775 and 36 + 21 = 57.
float[] button = Engine.Drawn.First(line => line.EndsWith("SAVE TRUCK LAYOUT")).Split('(', ')')[1].Split(", ").Select(float.Parse).ToArray();
Engine.Click(button[0] + button[2] / 2, button[1] + button[3] / 2);
// A click takes effect only in the next frame, so one frame is played.
Engine.Run(0.1f);
// The status label sits at y 80 under the button, at the button's x.
Console.WriteLine("Status: " + Engine.Drawn.First(line => line.StartsWith("Label (" + button[0] + ", 80")));
string savePath = Path.Combine(Paths.ConfigPath, "TruckDecorator", "purchased-items.json");
string saved = File.ReadAllText(savePath);
Console.WriteLine("Saved file " + savePath + ":\n" + saved);

Console.WriteLine("\n== Level 2 ==");
// Ends level 1. The registry is a plain list that Destroy does not touch, so it is cleared by
// hand.
UnityEngine.Object.Destroy(truck);
foreach (var item in items) UnityEngine.Object.Destroy(item);
ItemManager.instance.spawnedItems.Clear();
// The new truck stands elsewhere and is turned a quarter round, so a restored item's world place
// must differ from level 1 while its truck-local place matches.
truck = SpawnTruck(new Vector3(-20, 0, 40), new Quaternion(0, 0.7071068f, 0, 0.7071068f));
// Items come back in another order and at other places, so only their instance names can link them
// to the saved entries.
SpawnItem(crate, "Crate 2", new Vector3(-21, 0, 39), Quaternion.identity);
SpawnItem(crate, "Crate 1", new Vector3(-19, 0, 41), Quaternion.identity);
SpawnItem(flashlight, "Flashlight 1", new Vector3(-20, 0, 40), Quaternion.identity);
string logPath = Path.Combine(root, "LogOutput.log");
// Plays one frame at a time, up to 600 frames (60 s), until the log reports the restore.
for (int frame = 0; frame < 600 && !File.ReadAllText(logPath).Contains("Restored saved positions"); frame++) Engine.Run(0.1f);

Console.WriteLine("Positions relative to the new truck, beside the saved ones:");
// Walks the entries saved in level 1 and finds each live item by its instance name.
foreach (JsonElement entry in JsonDocument.Parse(saved).RootElement.GetProperty("items").EnumerateArray())
{
    string instanceName = entry.GetProperty("instanceName").GetString();
    JsonElement savedPosition = entry.GetProperty("localPosition");
    GameObject placed = UnityEngine.Object.FindObjectsOfType<ItemAttributes>().First(item => item.instanceName == instanceName).gameObject;
    // Converts to the new truck's local frame, the frame the entry was saved in. For Crate 1,
    // level 1 gave (9, 0.5, 3) − (10, 0, 5) = (-1, 0.5, -2), so "now" should print the same.
    Vector3 now = truck.transform.InverseTransformPoint(placed.transform.position);
    Console.WriteLine($"  {instanceName}: now ({now.x:F3}, {now.y:F3}, {now.z:F3}), saved ({savedPosition.GetProperty("x").GetSingle():F3}, {savedPosition.GetProperty("y").GetSingle():F3}, {savedPosition.GetProperty("z").GetSingle():F3})");
}

static RoomVolume SpawnTruck(Vector3 position, Quaternion rotation)
{
    var truck = new GameObject("Truck");
    truck.transform.position = position;
    truck.transform.rotation = rotation;
    var volume = truck.AddComponent<BoxCollider>();
    volume.isTrigger = true;
    volume.size = new Vector3(4, 3, 8);
    var room = truck.AddComponent<RoomVolume>();
    room.Truck = true;
    return room;
}

// Builds a purchased item the way the game lists one: a body, attributes naming its asset and
// instance, a grab object, and an entry in ItemManager's registry.
static ItemAttributes SpawnItem(Item asset, string instanceName, Vector3 position, Quaternion rotation)
{
    var item = new GameObject(instanceName);
    item.transform.position = position;
    item.transform.rotation = rotation;
    item.AddComponent<Rigidbody>();
    var attributes = item.AddComponent<ItemAttributes>();
    attributes.item = asset;
    attributes.instanceName = instanceName;
    attributes.physGrabObject = item.AddComponent<PhysGrabObject>();
    ItemManager.instance.spawnedItems.Add(attributes);
    return attributes;
}
