/*
 * Hooks three game steps so the hats behave as ordinary items. After the game sets up its items,
 * Register writes a fresh stats entry for each hat and adds it to, or removes it from, the utility
 * loot pool according to the setting. The game's item text lookup is answered for hat ids before
 * its table is read. After the console registers spawn targets, the hat ids are appended to the
 * suggestions for the spawn command's first argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
namespace HatsHatsHats
{
    // Registers every hat in the game's items each time they're set up, and in the utility loot
    // pool when allowed.
    [HarmonyPatch(typeof(Item), "SetupItems")]
    internal static class SetupPatch
    {
        private static void Postfix()
        {
            Register();
        }

        internal static void Register()
        {
            try
            {
                List<string> util = null;
                // Without a utility pool the hats are still registered, just never put in loot.
                if (ItemLootPool.pool != null) ItemLootPool.pool.TryGetValue("utility", out util);
                foreach (var d in Hats.All)
                {
                    var s = Hats.NewInfo(d);
                    s.fullName = d.Name;
                    s.description = d.Desc;
                    // Assigned by key, so a repeat call replaces the entry rather than adding a
                    // second one.
                    Item.GlobalItems[d.Id] = s;
                    if (util != null)
                    {
                        // The Contains check keeps repeated setups from listing a hat twice; with
                        // the setting off, the hat is removed at the next setup.
                        if (Plugin.ConeInLoot.Value) { if (!util.Contains(d.Id)) util.Add(d.Id); }
                        else util.Remove(d.Id);
                    }
                }
                Plugin.Log.LogInfo("Added " + Hats.All.Count + " hat(s) to the game.");
            }
            catch (Exception e) { Plugin.Log.LogError("Couldn't add the hats: " + e); }
        }
    }

    // Give the hats their name and description before the game's text table is asked.
    [HarmonyPatch(typeof(Locale), "GetItem")]
    internal static class NamePatch
    {
        private static bool Prefix(string str, ref string __result)
        {
            string n = Hats.NameOf(str);
            // Returning true lets the game's own lookup run for every key that is not a hat.
            if (n == null) return true;
            __result = n;
            // Returning false skips the original, so the hat text never needs to be in the game's
            // table.
            return false;
        }
    }

    // Add the hat ids to the console's autofill list for the spawn command.
    [HarmonyPatch(typeof(ConsoleScript), "RegisterSpawnEntities")]
    internal static class ConsoleListPatch
    {
        private static void Postfix(ConsoleScript __instance)
        {
            try
            {
                var m = AccessTools.Method(typeof(ConsoleScript), "SearchExact");
                // The method may be static or instance, so the instance is passed only when it is
                // needed.
                object cmd = m == null ? null : m.Invoke(m.IsStatic ? null : __instance, new object[] { "spawn" });
                if (cmd == null) return;
                var f = AccessTools.Field(cmd.GetType(), "argAutofill");
                var d = f == null ? null : f.GetValue(cmd) as IDictionary;
                // Key 0 holds the first argument's suggestion list; without it nothing is added.
                if (d == null || !d.Contains(0)) return;
                var names = d[0] as List<string>;
                if (names == null) return;
                foreach (var h in Hats.All) if (!names.Contains(h.Id)) names.Add(h.Id);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Couldn't add the hats to the console spawn list: " + e.Message); }
        }
    }
}
