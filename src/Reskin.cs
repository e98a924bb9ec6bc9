/*
 * Binds the per-character offsets and the fit switch, and decides for a character index whether
 * the reskin plugin is loaded and enabled. On looks the plugin up once, Flag reads switches from
 * that plugin's own config, and Pixels combines both with the fit switch to give the offset
 * HeadFit applies. Index 0 is Expie, 1 is Milky and 2 is Dune.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
// Settings for fitting hats to the Interpretation reskin, and whether it is in use for a character.
namespace HatsHatsHats
{
    internal static class Reskin
    {
        /// <summary>
        /// Must run before On or Pixels, which read these entries without null checks. The float
        /// arguments become the defaults, so Plugin's ex of 2 puts Expie's hat two pixels forward,
        /// and what names the subject in each description.
        /// </summary>
        public static void Bind(ConfigFile c, float ex, float ey, float mx, float my, float dx, float dy, string what)
        {
            DuneX = c.Bind("Interpretation", "DuneX", dx,
                "With the Interpretation reskin (v1.2.0 or newer): move " + what + " on Dune forward (+) or back (-), in pixels.");
            DuneY = c.Bind("Interpretation", "DuneY", dy,
                "With the Interpretation reskin (v1.2.0 or newer): move " + what + " on Dune up (+) or down (-), in pixels.");
            Fit = c.Bind("Interpretation", "FitToReskin", true,
                "Fit " + what + " to the Interpretation reskin. Only does something when the Interpretation mod is installed. Also on the pause screen.");
            ExpieX = c.Bind("Interpretation", "ExpieX", ex,
                "With the Interpretation reskin: move " + what + " on Expie forward (+) or back (-), in pixels.");
            ExpieY = c.Bind("Interpretation", "ExpieY", ey,
                "With the Interpretation reskin: move " + what + " on Expie up (+) or down (-), in pixels.");
            MilkyX = c.Bind("Interpretation", "MilkyX", mx,
                "With the Interpretation reskin: move " + what + " on Milky forward (+) or back (-), in pixels.");
            MilkyY = c.Bind("Interpretation", "MilkyY", my,
                "With the Interpretation reskin: move " + what + " on Milky up (+) or down (-), in pixels.");
        }

        /// <summary>Whether the reskin is installed and turned on for this character.</summary>
        public static bool On(int chr)
        {
            // Only indices 0 to 2 map to a character; any other value is never fitted.
            if (chr < 0 || chr > 2) return false;
            if (!looked)
            {
                // Set before the lookup, so the plugin list is searched only once, and a plugin
                // that loads after this first call is not seen.
                looked = true;
                if (Chainloader.PluginInfos.TryGetValue("interpretation", out var info) && info != null)
                {
                    plugin = info.Instance;
                    // Dune's switch is only consulted from a minimum reskin version; with older
                    // versions Dune is never fitted.
                    hasDune = info.Metadata != null && info.Metadata.Version >= new Version(1, 2, 0);
                }
            }
            if (plugin == null || (chr == 2 && !hasDune)) return false;
            // Both the reskin's global switch and the character's own switch must be on.
            return Flag("General", "Enabled") && Flag("Characters", chr == 0 ? "Expie" : chr == 1 ? "Milky" : "Dune");
        }

        /// <summary>A switch in the reskin's own config. Only an explicit off counts.</summary>
        private static bool Flag(string section, string key)
        {
            // A missing entry counts as on.
            return !plugin.Config.TryGetEntry(section, key, out ConfigEntry<bool> e) || e.Value;
        }

        /// <summary>How far to sit a whole hat off wherever the body carries its head, in pixels.
        /// 0,0 when the fit is off or the reskin isn't in use.</summary>
        public static Vector2 Pixels(int chr)
        {
            // Zero when the fit is off. HeadFit then snaps head wearables to the head's origin,
            // while the WearWearable postfix leaves them where the game put them.
            if (!Fit.Value || !On(chr)) return Vector2.zero;
            return chr == 1 ? new Vector2(MilkyX.Value, MilkyY.Value)
                 : chr == 0 ? new Vector2(ExpieX.Value, ExpieY.Value)
                 : new Vector2(DuneX.Value, DuneY.Value);
        }

        /// <summary>
        /// Read on every Pixels call, so changes to these entries take effect at the next check.
        /// </summary>
        internal static ConfigEntry<float> ExpieX, ExpieY, MilkyX, MilkyY, DuneX, DuneY;
        internal static ConfigEntry<bool> Fit;
        /// <summary>
        /// Null when the reskin is not loaded, which makes On false for every character.
        /// </summary>
        private static BaseUnityPlugin plugin;
        private static bool looked, hasDune;
    }
}
