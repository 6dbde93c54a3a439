/*
 * Loads the plug-in into a fresh scene, then checks that it created its TruckDecorator config
 * folder and wrote three lines to the log: its loaded line, its save path and an API probe line
 * naming ItemManager's spawnedItems field.
 */
using System.IO;
using BepInEx;
using Xunit;

namespace TruckDecorator.Tests
{
    public class LoadTests : SceneTest
    {
        [Fact]
        public void LoadMakesItsConfigFolderAndLogsItsLoadedLineSavePathAndApiProbe()
        {
            LoadPlugin();

            Assert.True(Directory.Exists(Path.Combine(Paths.ConfigPath, "TruckDecorator")));
            string log = Log;
            Assert.Contains("[Info   :TruckDecorator] TruckDecorator 0.3.8 loaded", log);
            Assert.Contains("Purchased equipment snapshots: " + SavePath, log);
            Assert.Matches(@"\[API probe\] FIELD ItemManager\..* spawnedItems", log);
        }
    }
}
