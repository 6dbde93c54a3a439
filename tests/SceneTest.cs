using System;
using System.IO;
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
        private readonly string root = Path.Combine(Path.GetTempPath(), "truckdecorator-tests", Guid.NewGuid().ToString("N"));

        protected SceneTest()
        {
            Paths.ConfigPath = Path.Combine(root, "config");
            SemiFunc.masterClientOrSingleplayer = true;
            var managers = new GameObject("Managers");
            managers.AddComponent<StatsManager>();
            managers.AddComponent<ItemManager>();
        }

        protected string SavePath => Path.Combine(Paths.ConfigPath, "TruckDecorator", "purchased-items.json");
        protected string Log => File.ReadAllText(Path.Combine(root, "LogOutput.log"));

        /// <summary>Loads the plug-in as the mod loader does.</summary>
        protected static TruckDecoratorPlugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<TruckDecoratorPlugin>();

        public void Dispose()
        {
            foreach (var target in UnityEngine.Object.FindObjectsOfType<UnityEngine.Object>()) UnityEngine.Object.Destroy(target);
            Directory.Delete(root, true);
        }
    }
}
