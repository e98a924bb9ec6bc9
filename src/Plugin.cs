/*
 * Starts the mod. It binds the settings, takes over the game's resource loading so hat ids resolve
 * to built hat objects, and applies the Harmony patches and the run-start hook. It also adds the
 * hats to items that were set up before it loaded, and creates a hidden, persistent object that
 * keeps head wearables in place.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
namespace HatsHatsHats
{
    [BepInPlugin("hatshatshats", "Hats Hats Hats", Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Version = "1.0.2";
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> SantaOnStart;
        internal static ConfigEntry<bool> ConeInLoot;

        private void Awake()
        {
            Log = Logger;

            SantaOnStart = Config.Bind("Santa Hat", "GiveOnNewRun", true,
                "Start every new run wearing a Santa hat.");
            ConeInLoot = Config.Bind("Traffic Cone", "FindAndBuy", true,
                "Traffic cone hats can turn up in loot around the layers and in trader stock.");

            Reskin.Bind(Config, ex: 2f, ey: 0f, mx: 0f, my: 1f, dx: -1f, dy: 2f, what: "hats");

            // From here on, a hat id passed to Resources.Load is answered with a built hat object
            // instead of finding nothing.
            HatResources.Install();

            var harmony = new Harmony("hatshatshats");
            harmony.PatchAll(typeof(Plugin).Assembly);
            // Patched by hand because its target is looked up at run time; if that target is
            // missing, Patch logs a warning and returns.
            StartGift.Patch(harmony);

            // Items get added when the game sets up its items. Catch up if they already are.
            if (Item.GlobalItems != null && Item.GlobalItems.Count > 0 && !Item.GlobalItems.ContainsKey(Hats.Cone))
            {
                // Register writes each hat by key, so when SetupItems runs again later its postfix
                // only rewrites the same entries.
                SetupPatch.Register();
            }

            // Sit the hat back on the head if the body puts it somewhere else.
            var go = new GameObject("HatsHeadFit");
            UnityEngine.Object.DontDestroyOnLoad(go);
            // Hidden and kept across scenes, so the component runs for the whole session and never
            // shows in the hierarchy.
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<HeadFit>();

            Log.LogInfo("Hats Hats Hats " + Version + " loaded.");
        }
    }
}
