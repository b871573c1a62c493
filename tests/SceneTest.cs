using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts a new run of the example's scenes through the host loop, with its own
    /// PlayerPrefs file, and fails if a script threw.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected readonly string PrefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");

        protected SceneTest()
        {
            EngineHost.Reset();
            EngineHost.EchoLog = false;
            EngineHost.PlayerPrefsPath = PrefsPath;
            Example.Scenes.RegisterAll();
        }

        /// <summary>Starts the run (SampleScene) and plays the first frame.</summary>
        protected void Start()
        {
            EngineHost.Start();
            EngineHost.Step();
        }

        protected static void Frames(int count = 1)
        {
            for (int i = 0; i < count; i++) EngineHost.Step();
        }

        protected static void Seconds(float seconds) => EngineHost.Run(seconds);

        protected static GameObject Player => GameObject.FindGameObjectWithTag("Player");

        protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>(true);

        protected static void Press(KeyCode key)
        {
            EngineHost.SetKey(key, true);
            EngineHost.Step();
            EngineHost.SetKey(key, false);
            EngineHost.Step();
        }

        /// <summary>Stands the player beside the object and presses E.</summary>
        protected static void Interact(string objectName)
        {
            Player.transform.position = GameObject.Find(objectName).transform.position + new Vector3(1.2f, 0f, 0f);
            Press(KeyCode.E);
        }

        /// <summary>Opens the shop at its stand and buys the product through the shop screen.</summary>
        protected static void BuyAtTheShopStand(string product)
        {
            Interact("Shop Stand");
            Transform panel = Find<SELSAREL.InventorySystem.UI.JUShopUI>().transform.Find("Generated Shop Canvas/Shop Screen/Shop Panel");
            Assert.True(EngineHost.Click(panel.Find("ProductListPanel/Products/" + product).gameObject));
            Assert.True(EngineHost.Click(panel.Find("ProductDetailPanel/PurchaseButton").gameObject));
        }

        public virtual void Dispose()
        {
            Exception[] thrown = EngineHost.Exceptions.ToArray();
            EngineHost.Reset();
            if (File.Exists(PrefsPath)) File.Delete(PrefsPath);
            Assert.True(thrown.Length == 0, "scripts threw: " + string.Join("\n", thrown.Select(e => e.ToString())));
        }
    }
}
