/*
 * Describes each hat as text art, a letter-to-colour table and stats, and turns it into game
 * objects on demand. Template is the entry point. It builds a hat once by cloning the game's
 * holiday hat prefab, painting the art into a point-filtered texture, making the normal and Milky
 * sprites and sizing the collider to the painted pixels. It then caches the clone under an
 * inactive holder. Get and NameOf serve id and text lookups, and NewInfo fills the stats block
 * that registration stores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
// The hats, how they're drawn, and how the game finds them.
//
// The sprites are written out below, one string of letters for every row of pixels, so anyone can
// change the picture by editing the text.
namespace HatsHatsHats
{
    // One hat. Every colour a sprite uses has to be in Colors.
    internal class HatDef
    {
        /// <summary>
        /// Id is the key for every lookup and is matched ignoring case; Name and Desc are what the
        /// item text lookup returns.
        /// </summary>
        public string Id, Name, Desc;

        // Text art, one string of letters a row. Every distinct letter is a colour from Colors.
        public string[] Art;
        /// <summary>
        /// Letters not in this table, '.' included, are drawn transparent and left out of Bounds.
        /// </summary>
        public Dictionary<char, Color32> Colors;

        // The pivot in pixels from the bottom left.
        public int PivotX, PivotY;

        // The rest of what the game needs to know.
        public int Value;
        /// <summary>
        /// Copied straight into the stats block by NewInfo.
        /// </summary>
        public float Armor, HitLoss, Isolation, Weight;
        public int VisualOffset;

        // Made once, on first use.
        public Sprite Main, Milky;
        /// <summary>
        /// Measured in art pixels relative to the pivot; Build divides by 8 to get collider units.
        /// </summary>
        public Rect Bounds; // round the painted pixels, scaled into colliders afterwards
    }

    internal static class Hats
    {
        public const string Cone = "trafficconehat";
        public const string Santa = "holidayhat";

        /// <summary>
        /// Filled only by the static constructor; registration and the console list walk it in this
        /// order.
        /// </summary>
        public static readonly List<HatDef> All = new List<HatDef>();
        /// <summary>
        /// Ignores case, so "TrafficConeHat" finds the cone; the holiday hat is never added here.
        /// </summary>
        private static readonly Dictionary<string, HatDef> byId = new Dictionary<string, HatDef>(StringComparer.OrdinalIgnoreCase);

        // One GameObject per hat, made once and kept under an inactive holder.
        private static readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Created on the first Build and reused; because it is inactive, the templates under it
        /// neither show nor run in any scene.
        /// </summary>
        private static GameObject holder;

        /// <summary>
        /// Runs before the first use of Hats, so All and byId are filled by the time Plugin or the
        /// Resources override reads them.
        /// </summary>
        static Hats()
        {
            // ===================================================================== CONE =====
            var cone = new HatDef
            {
                Id = Cone,
                Name = "Traffic Cone",
                Desc = "A traffic cone. Worn on the head, it says \"caution\" louder than any words could."
            };
            // Rows go top to bottom, and the first row sets the width, so every row should be that
            // long.
            cone.Art = new[]
            {
                "......................",
                "......................",
                "..........DL..........",
                ".........DOL..........",
                ".........DOL..........",
                ".........SWW..........",
                "........SSWWW.........",
                "........DOOOL.........",
                ".......DDOOOLL........",
                ".......SSWWWWW........",
                "......SSWWWWWWW.......",
                "......DDOOOOOOL.......",
                ".....DDOOOOOOOLL......",
                "..BGGGGGGGGGGGGGGGG...",
                "..BBBBBBBBBBBBBBBBB...",
                "......................",
                "......................",
                "......................",
                "......................",
                "......................",
                "......................",
                "......................",
                "......................",
                "......................"
            };
            cone.Colors = new Dictionary<char, Color32>
            {
                {'O', Hex("F47A20")}, // orange
                {'L', Hex("FF9E4A")}, // lighter orange
                {'D', Hex("C9561A")}, // darker orange, the left side
                {'W', Hex("F2F2F2")}, // reflective band
                {'S', Hex("BEBEC8")}, // band shaded
                {'G', Hex("4A4A52")}, // base, top
                {'B', Hex("26262B")}  // base, bottom and left edge
            };
            // On the 22-pixel-wide art, x 11 is the horizontal centre (11/22 = 0.5), and y 9,
            // counted up from the bottom, is the base's bottom row.
            cone.PivotX = 11; cone.PivotY = 9;
            cone.Value = 6; cone.Armor = 0.4f; cone.HitLoss = 0.5f; cone.Isolation = 0.02f;
            cone.Weight = 0.4f; cone.VisualOffset = 8;
            Add(cone);
        }

        /// <summary>
        /// A later hat with the same Id would replace the earlier one in byId, but both would stay
        /// in All.
        /// </summary>
        private static void Add(HatDef d) { All.Add(d); byId[d.Id] = d; }

        /// <summary>
        /// Expects six hex digits, RRGGBB, with no '#', and alpha is always 255; "F47A20" gives
        /// 244, 122, 32.
        /// </summary>
        private static Color32 Hex(string h)
        {
            return new Color32(Convert.ToByte(h.Substring(0, 2), 16),
                               Convert.ToByte(h.Substring(2, 2), 16),
                               Convert.ToByte(h.Substring(4, 2), 16), 255);
        }

        /// <summary>
        /// Returns null for a null or unknown id, which callers take to mean the id is not one of
        /// these hats.
        /// </summary>
        public static HatDef Get(string id) { HatDef d; return id != null && byId.TryGetValue(id, out d) ? d : null; }

        // The name, or with "dsc" on the end the description, for the game's item text lookup.
        public static string NameOf(string key)
        {
            if (key == null) return null;
            // "trafficconehatdsc" asks for the cone's description and "trafficconehat" for its
            // name.
            bool desc = key.EndsWith("dsc", StringComparison.Ordinal);
            string id = desc ? key.Substring(0, key.Length - 3) : key;
            // Only the Santa hat's name is supplied. Its "dsc" key falls through to Get, finds
            // nothing and returns null, so the game's own text is used.
            if (!desc && string.Equals(id, Santa, StringComparison.OrdinalIgnoreCase)) return "Santa Hat";
            var d = Get(id);
            return d == null ? null : (desc ? d.Desc : d.Name);
        }

        // A stats block for a head-slot wearable.
        public static ItemInfo NewInfo(HatDef d)
        {
            // Fixed settings shared by every hat: worn on the limb named Head in the slot "hat",
            // not usable, and destroyed when condition reaches zero.
            var s = new ItemInfo
            {
                category = "utility",
                slotRotation = 0f, usable = false, usableOnLimb = false, destroyAtZeroCondition = true,
                wearable = true, desiredWearLimb = "Head", wearSlotId = "hat"
            };
            s.wearableArmor = d.Armor;
            s.wearableHitDurabilityLossMultiplier = d.HitLoss;
            s.wearableIsolation = d.Isolation;
            s.wearableVisualOffset = d.VisualOffset;
            s.weight = d.Weight;
            s.value = d.Value;
            s.rec = new Recognition(0);
            // Keywords, if the game can make them.
            try { s.SetTags(); } catch (Exception) { }
            return s;
        }

        private static void MakeSprites(HatDef d)
        {
            // Main doubles as the built-once flag, so the texture and both sprites are made on the
            // first call only.
            if (d.Main != null) return;

            int h = d.Art.Length, w = d.Art[0].Length;
            var pixels = new Color32[w * h];
            int minX = w, maxX = -1, minY = h, maxY = -1;
            for (int row = 0; row < h; row++)
            {
                string line = d.Art[row];
                // The art runs top to bottom but texture rows count from the bottom, so row 0
                // lands at y = h - 1, which is 23 for 24 rows.
                int y = h - 1 - row;
                for (int x = 0; x < w; x++)
                {
                    Color32 c;
                    // Rows shorter than the width are padded with transparent pixels; characters
                    // past the width are never read.
                    if (x < line.Length && d.Colors.TryGetValue(line[x], out c))
                    {
                        pixels[y * w + x] = c;
                        if (x < minX) minX = x;
                        if (x > maxX) maxX = x;
                        if (y < minY) minY = y;
                        if (y > maxY) maxY = y;
                    }
                    else pixels[y * w + x] = new Color32(0, 0, 0, 0);
                }
            }

            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            // Point filtering and clamping keep the pixel-art edges sharp and stop edge pixels
            // blending with the opposite side.
            tex.filterMode = FilterMode.Point;
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixels32(pixels);
            tex.Apply();
            tex.name = d.Id; tex.hideFlags = HideFlags.HideAndDontSave;

            // 8 pixels to the unit.
            d.Main = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(d.PivotX / (float)w, d.PivotY / (float)h), 8f);
            d.Main.name = d.Id; d.Main.hideFlags = HideFlags.HideAndDontSave;
            // Milky's sprite has its pivot one pixel lower and further left.
            d.Milky = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2((d.PivotX - 1) / (float)w, (d.PivotY - 1) / (float)h), 8f);
            d.Milky.name = d.Id + "milky"; d.Milky.hideFlags = HideFlags.HideAndDontSave;

            // Art with no painted pixel gets a 1 by 1 pixel box at the pivot, so the collider
            // still has a size.
            if (maxX < 0) { d.Bounds = new Rect(0, 0, 1, 1); return; }
            // In pixels from the pivot, left to right and bottom up.
            d.Bounds = new Rect(minX - d.PivotX, minY - d.PivotY, maxX - minX + 1, maxY - minY + 1);
        }

        // The template GameObject for a hat, made the first time it's asked for, and the cached one
        // afterwards.
        public static UnityEngine.Object Template(string path)
        {
            // Only ids in byId get a template; any other path returns null, which the Resources
            // override treats as not handled.
            var d = Get(path);
            if (d == null) return null;
            GameObject o;
            // The second check catches a cached object Unity has destroyed, which compares equal
            // to null, so the hat is rebuilt.
            if (templates.TryGetValue(d.Id, out o) && o != null) return o;
            o = Build(d);
            // A failed build is not cached, so the next request tries again.
            if (o != null) templates[d.Id] = o;
            return o;
        }

        private static GameObject Build(HatDef d)
        {
            // Based on the game's own holiday hat, with the sprites switched.
            GameObject prefab = Resources.Load<GameObject>(Santa);
            // The holiday hat id has no HatDef, so this load passes through the override to the
            // game's own resources; without that prefab no hat can be built.
            if (prefab == null) { Plugin.Log.LogError("Couldn't find the game's holiday hat to base the " + d.Name + " on."); return null; }
            MakeSprites(d);

            if (holder == null)
            {
                holder = new GameObject("HatsHatsHatsTemplates");
                holder.SetActive(false);
                holder.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(holder);
            }
            // Cloned under the inactive holder, so the copy starts inactive and stays out of the
            // scene.
            GameObject b = UnityEngine.Object.Instantiate(prefab, holder.transform);
            b.name = d.Id;

            var item = b.GetComponent<Item>();
            // Until this line the clone still carries the holiday hat's id.
            item.id = d.Id;
            var sr = b.GetComponent<SpriteRenderer>();
            sr.sprite = d.Main;

            var swap = b.GetComponent<WearableSpriteSwap>();
            // An existing swap component is reused, but its lists are replaced: the normal sprite
            // first, the Milky one second, and no custom scales.
            if (swap == null) swap = b.AddComponent<WearableSpriteSwap>();
            swap.sprites = new List<Sprite> { d.Main, d.Milky };
            swap.customScale = new List<float>();

            var box = b.GetComponent<BoxCollider2D>();
            if (box != null)
            {
                // Centres the box on the painted pixels: Bounds -9, 0, 17 by 13 gives a 2.125 by
                // 1.625 box at offset -0.0625, 0.8125; a prefab without a box is left as it is.
                box.size = new Vector2(d.Bounds.width / 8f, d.Bounds.height / 8f);
                box.offset = new Vector2((d.Bounds.x + d.Bounds.width * 0.5f) / 8f, (d.Bounds.y + d.Bounds.height * 0.5f) / 8f);
            }

            return b;
        }
    }
}
