/*
 * Stand-in for the Interpretation reskin mod: its plug-in identity and the switches that Hats Hats
 * Hats reads from its config. It reskins nothing.
 */
using BepInEx;
namespace Interpretation
{
    [BepInPlugin("interpretation", "Interpretation", "1.2.0")]
    public class InterpretationPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Config.Bind("General", "Enabled", true, "Reskin the characters.");
            foreach (var c in new[] { "Expie", "Milky", "Dune" }) Config.Bind("Characters", c, true, "Reskin " + c + ".");
        }
    }
}
