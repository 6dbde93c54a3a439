/*
 * Saves a two-crate layout in one level, then checks how the plug-in puts the items back in a
 * later truck. The cases cover matching by instance name with motion stopped, a retry for an item
 * that spawns late, a plug-in reloaded between levels, falling back to the backup when the main
 * file is empty, and doing nothing on a client. Every case moves the new truck to (-20, 0, 40) and
 * turns it a quarter round, so a correct restore has to apply both the move and the turn.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace TruckDecorator.Tests
{
    public class RestoreTests : SceneTest
    {
        /// <summary>
        /// An eighth of a turn (45°) about the y axis, so a restored rotation that is not the
        /// identity can be checked.
        /// </summary>
        private static readonly Quaternion EighthTurn = new Quaternion(0, 0.3826834f, 0, 0.9238795f);

        /// <summary>Level 1: two items of one asset saved at truck-local (-1, 0.5, -2) and (1, 0.5, -2); then the level ends.</summary>
        private static void SaveLevelOne()
        {
            // This truck is unturned at (10, 0, 5), so truck-local is world minus that point:
            // Crate 1 at (9, 0.5, 3) saves as (-1, 0.5, -2).
            SpawnTruck(new Vector3(10, 0, 5), Quaternion.identity);
            SpawnItem("Crate", "Crate 1", new Vector3(9, 0.5f, 3), EighthTurn);
            SpawnItem("Crate", "Crate 2", new Vector3(11, 0.5f, 3), Quaternion.identity);
            // Gives the plug-in 30 frames to notice the truck and draw the panel, whose button
            // ClickSave then hits.
            Engine.Run(3);
            ClickSave();
            // Destroying every room and item ends the level. The registry is a plain list that
            // Destroy never touches, so it is cleared by hand.
            foreach (var room in Object.FindObjectsOfType<RoomVolume>()) Object.Destroy(room);
            foreach (var item in Object.FindObjectsOfType<ItemAttributes>()) Object.Destroy(item);
            ItemManager.instance.spawnedItems.Clear();
        }

        /// <summary>Level 2: a new truck elsewhere, turned a quarter round.</summary>
        private static RoomVolume SpawnMovedTruck() => SpawnTruck(new Vector3(-20, 0, 40), QuarterTurn);

        private static void AssertRestored(RoomVolume truck, GameObject crate, float localX, Quaternion localRotation)
        {
            // Compares in truck-local terms: position through InverseTransformPoint and rotation
            // as inverse(truck rotation) × item rotation. Both crates share y 0.5 and z -2, so
            // only x is passed.
            Vector3 local = truck.transform.InverseTransformPoint(crate.transform.position);
            AssertNear(new[] { localX, 0.5f, -2f }, local.x, local.y, local.z);
            Quaternion turn = Quaternion.Inverse(truck.transform.rotation) * crate.transform.rotation;
            AssertNear(new[] { localRotation.x, localRotation.y, localRotation.z, localRotation.w }, turn.x, turn.y, turn.z, turn.w);
        }

        [Fact]
        public void ANewTruckGetsTheItemsBackAtTheirSavedPlacesByInstanceName()
        {
            LoadPlugin();
            SaveLevelOne();
            var truck = SpawnMovedTruck();
            // By position order alone, Crate 2 (truck-local x -1) would take Crate 1's place.
            var crate2 = SpawnItem("Crate", "Crate 2", new Vector3(-20, 0, 41), Quaternion.identity);
            var crate1 = SpawnItem("Crate", "Crate 1", new Vector3(-20, 0, 39), Quaternion.identity);
            // Gives Crate 1 motion and spin, so the test can check that the restore stops them.
            crate1.GetComponent<Rigidbody>().velocity = new Vector3(3, 0, 0);
            crate1.GetComponent<Rigidbody>().angularVelocity = new Vector3(0, 2, 0);

            // 100 frames of 0.1 s, time enough for the restore to finish.
            Engine.Run(10);

            Assert.Contains("Restored saved positions/rotations for all 2 purchased truck item(s).", Log);
            AssertRestored(truck, crate1, -1, EighthTurn);
            AssertRestored(truck, crate2, 1, Quaternion.identity);
            Vector3 velocity = crate1.GetComponent<Rigidbody>().velocity, spin = crate1.GetComponent<Rigidbody>().angularVelocity;
            AssertNear(new[] { 0f, 0f, 0f, 0f, 0f, 0f }, velocity.x, velocity.y, velocity.z, spin.x, spin.y, spin.z);
        }

        [Fact]
        public void AnItemThatSpawnsLateIsPlacedAfterThePartialRestoreRetry()
        {
            LoadPlugin();
            SaveLevelOne();
            var truck = SpawnMovedTruck();
            var crate1 = SpawnItem("Crate", "Crate 1", new Vector3(-20, 0, 39), Quaternion.identity);
            // Crate 2 is not spawned yet, so only half of the layout can be placed and the log
            // must report a partial restore.
            Engine.Run(40);
            Assert.Contains("Partial restore: restored 1/2 purchased item(s).", Log);
            AssertRestored(truck, crate1, -1, EighthTurn);

            // Crate 2 appears only after the partial restore. The next 20 seconds must give the
            // retry time to place it and log the full restore.
            var crate2 = SpawnItem("Crate", "Crate 2", new Vector3(-20, 0, 41), Quaternion.identity);
            Engine.Run(20);

            Assert.Contains("Restored saved positions/rotations for all 2 purchased truck item(s).", Log);
            AssertRestored(truck, crate2, 1, Quaternion.identity);
        }

        [Fact]
        public void ALayoutSavedByAnEarlierRunIsRestoredWhenTheFirstTruckAppears()
        {
            // Destroying the first plug-in object and adding a new one stands for a later game
            // run, so the layout can only come from the file on disk.
            var earlierRun = LoadPlugin();
            SaveLevelOne();
            Object.Destroy(earlierRun);
            LoadPlugin();
            var truck = SpawnMovedTruck();
            var crate1 = SpawnItem("Crate", "Crate 1", new Vector3(-20, 0, 39), Quaternion.identity);
            SpawnItem("Crate", "Crate 2", new Vector3(-20, 0, 41), Quaternion.identity);

            Engine.Run(10);

            AssertRestored(truck, crate1, -1, EighthTurn);
        }

        [Fact]
        public void AnEmptyMainLayoutFallsBackToItsBackupAndKeepsARecoveredCopy()
        {
            LoadPlugin();
            SaveLevelOne();
            // The valid save is kept as the backup, and the main file is then overwritten with a
            // layout that has no items. The restore must take the backup's places and leave a
            // .recovered copy equal to it.
            File.Copy(SavePath, SavePath + ".bak");
            File.WriteAllText(SavePath, "{\"formatVersion\":1,\"capturedUtc\":\"\",\"items\":[]}");
            var truck = SpawnMovedTruck();
            var crate1 = SpawnItem("Crate", "Crate 1", new Vector3(-20, 0, 39), Quaternion.identity);
            SpawnItem("Crate", "Crate 2", new Vector3(-20, 0, 41), Quaternion.identity);

            Engine.Run(10);

            AssertRestored(truck, crate1, -1, EighthTurn);
            Assert.Equal(File.ReadAllText(SavePath + ".bak"), File.ReadAllText(SavePath + ".recovered"));
        }

        [Fact]
        public void AClientRestoresNothing()
        {
            LoadPlugin();
            SaveLevelOne();
            // Host rights are dropped only after saving, so a layout exists but must not be
            // applied; Crate 1 stays where it spawned.
            SemiFunc.masterClientOrSingleplayer = false;
            SpawnMovedTruck();
            var crate1 = SpawnItem("Crate", "Crate 1", new Vector3(-20, 0, 39), Quaternion.identity);

            Engine.Run(10);

            Assert.DoesNotContain("Restored saved positions", Log);
            AssertNear(new[] { -20f, 0f, 39f }, crate1.transform.position.x, crate1.transform.position.y, crate1.transform.position.z);
        }
    }
}
