/*
 * Gives the player the game's holiday hat at the start of a new run. Patch finds the iterator
 * behind the player-placing step and adds a postfix to its MoveNext. The postfix acts only on the
 * call that ends the iteration: it creates the hat at the player and has the body pick it up.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
// Starting a new run with a Santa hat on.
namespace HatsHatsHats
{
    internal static class StartGift
    {
        public static void Patch(Harmony h)
        {
            try
            {
                var m = AccessTools.Method(typeof(WorldGeneration), "WorldPlacePlayer");
                // WorldPlacePlayer is an iterator, so its body runs in MoveNext; a postfix on the
                // outer method would only see the iterator being created.
                MethodInfo move = m == null ? null : AccessTools.EnumeratorMoveNext(m);
                if (move == null)
                {
                    Plugin.Log.LogWarning("Couldn't find where the game places the player, so there's no Santa hat at the start of a run.");
                    return;
                }
                // The postfix is found by its name and as a non-public static method, so renaming
                // it or making it public drops the hook.
                h.Patch(move, postfix: new HarmonyMethod(typeof(StartGift).GetMethod("Postfix",
                    BindingFlags.Static | BindingFlags.NonPublic)));
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Couldn't hook the start of a run: " + ex.Message); }
        }

        // MoveNext returns false once the player has been placed; only then, on the first layer.
        private static void Postfix(bool __result)
        {
            // Earlier steps return true and are ignored, so one hat is made per placement; with
            // the setting off, nothing is made even though the patch stays in place.
            if (__result || !Plugin.SantaOnStart.Value) return;
            try
            {
                var w = WorldGeneration.world;
                // Only depth 0 with no scene override counts as the start of a normal run; other
                // placements are skipped.
                if (w == null || w.biomeDepth != 0 || w.biomeOverride != WorldGeneration.OverrideSceneType.None) return;
                var body = PlayerCamera.main == null ? null : PlayerCamera.main.body;
                if (body == null) return;

                var go = Utils.Create(Hats.Santa, body.transform.position, 0f);
                var it = go == null ? null : go.GetComponent<Item>();
                if (it == null) return;

                // AutoPickUpItem decides where the hat goes, and HasWearable then shows whether it
                // ended up worn.
                body.AutoPickUpItem(it);
                Plugin.Log.LogInfo(body.HasWearable(it) ? "Santa hat on." : "Santa hat given (the hat slot was taken).");
            }
            catch (Exception ex) { Plugin.Log.LogWarning("Couldn't hand out the Santa hat: " + ex.Message); }
        }
    }
}
