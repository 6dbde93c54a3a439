/*
 * Checks that the plug-in's panel is drawn only while a truck RoomVolume is in the scene. With no
 * truck nothing is drawn; once a truck spawns, the box, the save button and two labels appear at
 * the screen's right edge; one frame after the truck is destroyed, nothing is drawn again.
 */
using UnityEngine;
using Xunit;

namespace TruckDecorator.Tests
{
    public class PanelTests : SceneTest
    {
        [Fact]
        public void PanelIsDrawnOnlyWhileATruckIsInTheLevel()
        {
            LoadPlugin();
            Engine.Run(3);
            Assert.Empty(Engine.Drawn);

            var truck = SpawnTruck(new Vector3(10, 0, 5), Quaternion.identity);
            Engine.Run(3);
            Assert.Equal(new[]
            {
                "Box (1642, 12, 266, 88) TruckDecorator",
                "Button (1650, 36, 250, 42) SAVE TRUCK LAYOUT",
                "Label (1650, 80, 250, 20) Arrange purchased items, then save your layout.",
                "Label (1650, 98, 250, 18) Keyboard shortcut: F6",
            }, Engine.Drawn);

            Object.Destroy(truck);
            Engine.Run(0.1f);
            Assert.Empty(Engine.Drawn);
        }
    }
}
