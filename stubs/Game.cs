/*
 * Stand-in for the game, which can't be had here: its items and loot pools, item text, the
 * console's spawn command, the player's body and wearables, the step that places the player on a
 * new run, and its own resources (the holiday hat prefab, with a blank placeholder sprite). Only
 * what the mod and the example call. Methods the mod patches are kept from being inlined, so the
 * patches always run.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Recognition
{
    public int level;
    public Recognition(int level) { this.level = level; }
}

public class ItemInfo
{
    public string category, fullName, description, desiredWearLimb, wearSlotId;
    public float slotRotation, weight, wearableArmor, wearableHitDurabilityLossMultiplier, wearableIsolation;
    public int value, wearableVisualOffset;
    public bool usable, usableOnLimb, destroyAtZeroCondition, wearable;
    public Recognition rec;
    public List<string> tags;

    // Search keywords from the category and the slot.
    public void SetTags() { tags = new[] { category, wearSlotId }.Where(t => t != null).ToList(); }
}

public static class ItemLootPool
{
    public static Dictionary<string, List<string>> pool;
}

public class Item : MonoBehaviour
{
    public string id;
    public static Dictionary<string, ItemInfo> GlobalItems;
    public ItemInfo Stats => GlobalItems != null && GlobalItems.TryGetValue(id, out var s) ? s : null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetupItems()
    {
        if (GlobalItems == null)
        {
            GlobalItems = new Dictionary<string, ItemInfo>();
            ItemLootPool.pool = new Dictionary<string, List<string>> { { "utility", new List<string>() } };
        }
        GlobalItems["holidayhat"] = new ItemInfo
        {
            category = "utility", fullName = "Holiday Hat", value = 4, weight = 0.2f,
            wearable = true, desiredWearLimb = "Head", wearSlotId = "hat", rec = new Recognition(0)
        };
        var util = ItemLootPool.pool["utility"];
        if (!util.Contains("holidayhat")) util.Add("holidayhat");
    }
}

public static class Locale
{
    private static readonly Dictionary<string, string> items = new Dictionary<string, string>
    {
        { "holidayhat", "Holiday Hat" }, { "holidayhatdsc", "A festive hat, for the season." }
    };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetItem(string str) { return items.TryGetValue(str, out var t) ? t : str; }
}

public class ConsoleScript : MonoBehaviour
{
    public class Command
    {
        public string name;
        public Dictionary<int, List<string>> argAutofill = new Dictionary<int, List<string>>();
    }

    private readonly List<Command> commands = new List<Command>();

    public Command SearchExact(string name) { return commands.FirstOrDefault(c => c.name == name); }

    private void Awake()
    {
        commands.Add(new Command { name = "spawn" });
        RegisterSpawnEntities();
    }

    // Suggests every id of the game's own resources for spawn's first argument.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RegisterSpawnEntities()
    {
        var spawn = SearchExact("spawn");
        if (!spawn.argAutofill.TryGetValue(0, out var names)) spawn.argAutofill[0] = names = new List<string>();
        names.AddRange(GameResources.Ids.Where(i => !names.Contains(i)));
    }
}

public static class Utils
{
    public static GameObject Create(string id, Vector3 pos, float rot)
    {
        var prefab = Resources.Load<GameObject>(id);
        if (prefab == null) return null;
        var o = Object.Instantiate(prefab, null);
        o.transform.localPosition = pos;
        return o;
    }
}

public class WearableSpriteSwap : MonoBehaviour
{
    public List<Sprite> sprites;
    public List<float> customScale;
}

public class PlayerCamera : MonoBehaviour
{
    public static PlayerCamera main;
    public Body body;
    private void Awake() { main = this; }
}

public class Limb : MonoBehaviour { }

public class Body : MonoBehaviour
{
    public int charType;
    private readonly List<Limb> limbs = new List<Limb>();
    private readonly Dictionary<string, Item> worn = new Dictionary<string, Item>();

    private void Awake()
    {
        foreach (var n in new[] { "Head", "Torso" })
        {
            var g = new GameObject(n);
            g.transform.parent = transform;
            limbs.Add(g.AddComponent<Limb>());
        }
    }

    public Limb LimbByName(string name) { return limbs.FirstOrDefault(l => l.gameObject.name == name); }

    // Puts the item on its limb's origin in its slot, showing Milky's sprite on Milky.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void WearWearable(Item item)
    {
        item.transform.parent = LimbByName(item.Stats.desiredWearLimb).transform;
        item.transform.localPosition = new Vector3();
        worn[item.Stats.wearSlotId] = item;
        var swap = item.GetComponent<WearableSpriteSwap>();
        var sr = item.GetComponent<SpriteRenderer>();
        if (swap != null && sr != null && swap.sprites.Count > 1) sr.sprite = swap.sprites[charType == 1 ? 1 : 0];
    }

    public bool HasWearable(Item item) { return worn.ContainsValue(item); }

    // Wears a wearable whose slot is free, and carries anything else on the body.
    public void AutoPickUpItem(Item item)
    {
        var s = item.Stats;
        if (s != null && s.wearable && !worn.ContainsKey(s.wearSlotId)) WearWearable(item);
        else { item.transform.parent = transform; item.transform.localPosition = new Vector3(); }
    }
}

public class WorldGeneration : MonoBehaviour
{
    public enum OverrideSceneType { None, Tutorial }
    public static WorldGeneration world;
    public int biomeDepth;
    public OverrideSceneType biomeOverride;

    private void Awake() { world = this; }

    public IEnumerator WorldPlacePlayer()
    {
        yield return null;
        PlayerCamera.main.body.transform.localPosition = new Vector3(12f, 3f, 0f);
        yield return null;
    }
}

// The game's own resources: the holiday hat prefab, made on the first load.
internal static class GameResources
{
    private static GameObject holidayHat;
    internal static readonly string[] Ids = { "holidayhat" };

    internal static Object Find(string path)
    {
        if (path != "holidayhat") return null;
        if (holidayHat != null) return holidayHat;
        holidayHat = new GameObject("holidayhat");
        holidayHat.AddComponent<Item>().id = "holidayhat";
        var blank = Sprite.Create(new Texture2D(16, 16, TextureFormat.RGBA32, false), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 8f);
        holidayHat.AddComponent<SpriteRenderer>().sprite = blank;
        holidayHat.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        holidayHat.AddComponent<WearableSpriteSwap>().sprites = new List<Sprite> { blank, blank };
        return holidayHat;
    }
}
