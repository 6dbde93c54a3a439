/*
 * Checks what a save writes and when. It covers which registered items count as inside the truck,
 * their truck-local position, rotation and battery, the F6 shortcut, and the backup kept when a
 * second save replaces the first. It also covers the refusals for a client and for an empty truck,
 * which leave the file as it was.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace TruckDecorator.Tests
{
    public class SaveTests : SceneTest
    {
        [Fact]
        public void SaveStoresThePurchasedItemsInsideTheTruckRelativeToIt()
        {
            LoadPlugin();
            // The truck is turned a quarter round about y, so saved positions must be rotated
            // back: a world offset (x, y, z) becomes local (-z, y, x).
            var truck = SpawnTruck(new Vector3(10, 0, 5), QuarterTurn);
            // The offset (3, 0.5, 0) turns back to local (0, 0.5, 3). A half turn less the truck's
            // quarter turn leaves a local quarter turn.
            SpawnItem("Crate", "Crate 1", new Vector3(13, 0.5f, 5), new Quaternion(0, 1, 0, 0));
            // The offset (-1, 1, 1) gives local (-1, 1, -1), and the same turn as the truck gives
            // the identity. A battery life of 73.6 is expected back as 74.
            SpawnItem("Flashlight", "Flashlight 1", new Vector3(9, 1, 6), QuarterTurn).AddComponent<ItemBattery>().batteryLife = 73.6f;
            // Inside through its room tracker, far outside the truck's collider.
            SpawnItem("Drone", "Drone 1", new Vector3(100, 0, -100), Quaternion.identity).AddComponent<RoomVolumeCheck>().CurrentRooms.Add(truck);
            // This item is inside the truck but carries ValuableObject, and it is expected to be
            // left out.
            SpawnItem("Vase", "Vase 1", new Vector3(10, 0, 5), Quaternion.identity).AddComponent<ValuableObject>();
            // Far outside the truck's box and without a room tracker, so it is not saved.
            SpawnItem("Lamp", "Lamp 1", new Vector3(100, 0, 100), Quaternion.identity);
            // An item whose asset name is empty is expected to be left out even though it sits at
            // the truck's centre.
            SpawnItem("", "Nameless 1", new Vector3(10, 0, 5), Quaternion.identity);
            Engine.Run(3);

            ClickSave();

            Assert.Contains("Label (1650, 80, 250, 20) Saved 3 purchased item(s)!", Engine.Drawn);
            var items = SavedItems();
            // Entries come out sorted by instance name; spawn order would put Flashlight 1 before
            // Drone 1.
            Assert.Equal(new[] { "Crate 1", "Drone 1", "Flashlight 1" }, items.Select(item => item.GetProperty("instanceName").GetString()));
            Assert.Equal("Crate", items[0].GetProperty("itemAsset").GetString());
            AssertNear(new[] { 0f, 0.5f, 3f }, Values(items[0].GetProperty("localPosition")));
            AssertNear(new[] { 0f, 0.7071068f, 0f, 0.7071068f }, Values(items[0].GetProperty("localRotation"), "xyzw"));
            // The crate has no ItemBattery, so its battery is written as -1.
            Assert.Equal(-1, items[0].GetProperty("batteryPercent").GetInt32());
            AssertNear(new[] { -1f, 1f, -1f }, Values(items[2].GetProperty("localPosition")));
            AssertNear(new[] { 0f, 0f, 0f, 1f }, Values(items[2].GetProperty("localRotation"), "xyzw"));
            Assert.Equal(74, items[2].GetProperty("batteryPercent").GetInt32());
        }

        /// <summary>Saves a layout of one crate at truck-local (-1, 0.5, -2) and returns the crate.</summary>
        private static GameObject SaveOneCrate()
        {
            LoadPlugin();
            SpawnTruck(new Vector3(10, 0, 5), Quaternion.identity);
            var crate = SpawnItem("Crate", "Crate 1", new Vector3(9, 0.5f, 3), Quaternion.identity);
            Engine.Run(3);
            ClickSave();
            return crate;
        }

        [Fact]
        public void F6SavesAndASecondSaveKeepsTheFirstAsBackup()
        {
            var crate = SaveOneCrate();
            string first = File.ReadAllText(SavePath);

            // In the unturned truck at (10, 0, 5), the move to (11, 0.5, 7) is local (1, 0.5, 2),
            // which the second save must write.
            crate.transform.position = new Vector3(11, 0.5f, 7);
            Engine.PressKey(KeyCode.F6);
            Engine.Run(0.1f);

            Assert.Equal(first, File.ReadAllText(SavePath + ".bak"));
            AssertNear(new[] { 1f, 0.5f, 2f }, Values(SavedItems()[0].GetProperty("localPosition")));
        }

        [Fact]
        public void SaveIsRefusedForAClientAndWithNothingEligibleLeavingTheFileAsItWas()
        {
            var crate = SaveOneCrate();
            string first = File.ReadAllText(SavePath);
            crate.transform.position = new Vector3(11, 0.5f, 7);

            // A client's save must leave the file byte for byte as it was.
            SemiFunc.masterClientOrSingleplayer = false;
            ClickSave();
            Assert.Equal(first, File.ReadAllText(SavePath));

            SemiFunc.masterClientOrSingleplayer = true;
            // Moving the only crate out of the truck leaves nothing eligible. The file stays
            // unchanged, and no .bak appears, since nothing was rewritten.
            crate.transform.position = new Vector3(100, 0, 100);
            ClickSave();
            Assert.Equal(first, File.ReadAllText(SavePath));
            Assert.False(File.Exists(SavePath + ".bak"));
            Assert.Contains("Label (1650, 80, 250, 20) Nothing to save. No registered purchased items were found inside the truck.", Engine.Drawn);
        }
    }
}
