/*
 * Gives every test case the same starting scene and helpers. The constructor points the config
 * path at a fresh random folder, sets SemiFunc.masterClientOrSingleplayer to true, and adds
 * StatsManager and ItemManager. Cases then load the plug-in, spawn trucks and registered items,
 * and click save through the shared helpers. They read results back through SavePath, Log,
 * SavedItems and Values, and Dispose destroys every live object and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using BepInEx;
using TruckDecoratorMod;
using UnityEngine;
using Xunit;

// The scene and the config path are static, so the cases run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TruckDecorator.Tests
{
    /// <summary>Each case starts from an empty scene with the game's managers and its own config folder.</summary>
    public abstract class SceneTest : IDisposable
    {
        /// <summary>
        /// A quarter turn (90°) about the y axis; it turns local +z toward world +x.
        /// </summary>
        protected static readonly Quaternion QuarterTurn = new Quaternion(0, 0.7071068f, 0, 0.7071068f);
        /// <summary>
        /// A fresh GUID folder per case, so no case can read another's save file, backup or log.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "truckdecorator-tests", Guid.NewGuid().ToString("N"));

        protected SceneTest()
        {
            // This must be set before LoadPlugin, as the save path is built under this folder.
            Paths.ConfigPath = Path.Combine(root, "config");
            SemiFunc.masterClientOrSingleplayer = true;
            var managers = new GameObject("Managers");
            managers.AddComponent<StatsManager>();
            managers.AddComponent<ItemManager>();
        }

        protected string SavePath => Path.Combine(Paths.ConfigPath, "TruckDecorator", "purchased-items.json");
        /// <summary>
        /// The log sits at the root, beside the config folder rather than inside it.
        /// </summary>
        protected string Log => File.ReadAllText(Path.Combine(root, "LogOutput.log"));

        /// <summary>Loads the plug-in as the mod loader does.</summary>
        protected static TruckDecoratorPlugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<TruckDecoratorPlugin>();

        /// <summary>
        /// A trigger box of 4 × 3 × 8 centred on the truck's position, flagged as the truck room.
        /// </summary>
        protected static RoomVolume SpawnTruck(Vector3 position, Quaternion rotation)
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

        /// <summary>A purchased item, listed in the purchase registry.</summary>
        protected static GameObject SpawnItem(string asset, string instanceName, Vector3 position, Quaternion rotation)
        {
            var item = new GameObject(instanceName);
            item.transform.position = position;
            item.transform.rotation = rotation;
            item.AddComponent<Rigidbody>();
            var attributes = item.AddComponent<ItemAttributes>();
            attributes.item = new Item { name = asset };
            attributes.instanceName = instanceName;
            attributes.physGrabObject = item.AddComponent<PhysGrabObject>();
            // Only items added to this registry count as purchased; a spawned object left out of
            // it is never saved.
            ItemManager.instance.spawnedItems.Add(attributes);
            return item;
        }

        /// <summary>Clicks where the panel draws SAVE TRUCK LAYOUT on a 1920-wide screen.</summary>
        protected static void ClickSave()
        {
            // The point (1700, 50) lies inside the save button's Rect (1650, 36, 250, 42), which
            // spans x 1650 to 1900 and y 36 to 78. The frame that follows delivers the click.
            Engine.Click(1700, 50);
            Engine.Run(0.1f);
        }

        protected JsonElement[] SavedItems()
            => JsonDocument.Parse(File.ReadAllText(SavePath)).RootElement.GetProperty("items").EnumerateArray().ToArray();

        /// <summary>
        /// Both sides are rounded to three decimals, so 0.70710677 and 0.7071068 both compare as
        /// 0.707.
        /// </summary>
        protected static void AssertNear(float[] expected, params float[] actual)
            => Assert.Equal(expected.Select(value => Math.Round(value, 3)), actual.Select(value => Math.Round(value, 3)));

        /// <summary>
        /// Reads the named keys in order; rotations pass "xyzw".
        /// </summary>
        protected static float[] Values(JsonElement vector, string keys = "xyz")
            => keys.Select(key => vector.GetProperty(key.ToString()).GetSingle()).ToArray();

        public void Dispose()
        {
            // Destroying every live object stops all coroutines and calls OnDestroy, so no plug-in
            // from this case keeps running into the next.
            foreach (var target in UnityEngine.Object.FindObjectsOfType<UnityEngine.Object>()) UnityEngine.Object.Destroy(target);
            Directory.Delete(root, true);
        }
    }
}
