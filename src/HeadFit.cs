/*
 * A hidden component moves each head wearable on the player's body to the reskin offset every half
 * second. A Harmony postfix on WearWearable does the same for a wearable as soon as it is put on,
 * so there is no half-second wait. Both convert pixels to units at 8 to the unit.
 */
using System;
using UnityEngine;
using HarmonyLib;
// Keeps head wearables at the reskin's offset on the player's head, checked twice a second and
// right after a wearable is put on.
namespace HatsHatsHats
{
    internal class HeadFit : MonoBehaviour
    {
        private float wait;

        private void Update()
        {
            // Unscaled time keeps the check running while the game is paused at a time scale of
            // zero.
            wait -= Time.unscaledDeltaTime;
            if (wait > 0f) return;
            // Since wait starts at zero, the first check runs on the first frame.
            wait = 0.5f;

            try
            {
                var body = PlayerCamera.main == null ? null : PlayerCamera.main.body;
                if (body == null) return;
                var head = body.LimbByName("Head");
                if (head == null) return;

                // Where to sit the hat, in pixels.
                Vector2 p = Reskin.Pixels(body.charType);
                // An offset of 2,0 pixels becomes 0.25,0 units.
                var want = new Vector3(p.x / 8f, p.y / 8f, 0f);

                foreach (Transform child in head.transform)
                {
                    Item it = child.GetComponent<Item>();
                    // Every item worn on the head is moved, not only these hats.
                    if (it == null || !it.Stats.wearable || it.Stats.desiredWearLimb != "Head") continue;
                    // The threshold of 1e-4 squared units is about 0.08 pixels, so positions
                    // already in place are not rewritten on every check.
                    if ((child.localPosition - want).sqrMagnitude > 1e-4f) child.localPosition = want;
                }
            }
            catch (Exception) { }
        }
    }

    // Right after a hat is put on.
    [HarmonyPatch(typeof(Body), "WearWearable")]
    internal static class HeadFitPatch
    {
        private static void Postfix(Body __instance, Item item)
        {
            try
            {
                if (item == null || __instance == null) return;
                var head = __instance.LimbByName("Head");
                // Acts only when the game has actually parented the item to the head; a zero
                // offset is left to the timer.
                if (head == null || item.transform.parent != head.transform) return;

                Vector2 p = Reskin.Pixels(__instance.charType);
                if (p == Vector2.zero) return;
                item.transform.localPosition = new Vector3(p.x / 8f, p.y / 8f, 0f);
            }
            catch (Exception) { }
        }
    }
}
