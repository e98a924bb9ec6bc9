/*
 * The mod's jobs and the rules they rest on, run through the mod as Chainloader.Start loads it and
 * the game stand-in drives it. The mod loads once per process, so the tests share that load and
 * run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HatsHatsHats.Tests
{
    // An override set before the mod's, answering its own path.
    internal class EarlierOverride : ResourcesAPI
    {
        /// <summary>
        /// A fixed object for the path "earlier", so a test can check that this same instance still
        /// comes back after the mod's override is set.
        /// </summary>
        internal static readonly GameObject Asset = new GameObject("earlier");
        protected override UnityEngine.Object Load(string path, Type systemTypeInstance)
        {
            return path == "earlier" ? Asset : base.Load(path, systemTypeInstance);
        }
    }

    internal static class Host
    {
        internal static readonly string LoadLog;
        /// <summary>
        /// Records whether the cone was in the item table straight after loading, before any test
        /// calls SetupItems again.
        /// </summary>
        internal static readonly bool RegisteredAtLoad;

        // The game has set up its items and an override before the mod loads.
        static Host()
        {
            ResourcesAPI.overrideAPI = new EarlierOverride();
            // Items are set up before the mod loads, so RegisteredAtLoad shows that the mod
            // registers the cone at load and not only on a later setup call.
            Item.SetupItems();
            // As a static constructor this runs once, at the first touch of Host, which each
            // test's constructor makes.
            LoadLog = Logged(() => Chainloader.Start(typeof(Plugin).Assembly, typeof(Interpretation.InterpretationPlugin).Assembly));
            RegisteredAtLoad = Item.GlobalItems.ContainsKey("trafficconehat");
        }

        internal static string Logged(Action a)
        {
            var was = Console.Out;
            var w = new StringWriter();
            Console.SetOut(w);
            // Console.Out is put back in finally, so an action that throws doesn't leave later
            // output going to the writer.
            try { a(); } finally { Console.SetOut(was); }
            return w.ToString();
        }

        // Changes a plug-in's setting as a user would, and puts it back afterwards.
        internal static void With<T>(string guid, string section, string key, T value, Action a)
        {
            // TryGetEntry matches on T as well as on section and key, so asking for a bool setting
            // with a float type fails this assert.
            Assert.True(Chainloader.PluginInfos[guid].Instance.Config.TryGetEntry(section, key, out ConfigEntry<T> e));
            var was = e.Value;
            e.Value = value;
            // Restoring in finally keeps one test's setting from leaking into the next, since all
            // tests share the one load.
            try { a(); } finally { e.Value = was; }
        }

        internal static Body Player(int character)
        {
            var body = new GameObject("Player").AddComponent<Body>();
            body.charType = character;
            // Each call makes a new camera, which takes over PlayerCamera.main for this body.
            new GameObject("Camera").AddComponent<PlayerCamera>().body = body;
            return body;
        }

        internal static string PlaceOnRun(Body body, int depth, WorldGeneration.OverrideSceneType scene)
        {
            var world = new GameObject("World").AddComponent<WorldGeneration>();
            // Depth and scene are set before the enumerator first moves, since they decide whether
            // a Santa hat is given.
            world.biomeDepth = depth;
            world.biomeOverride = scene;
            var place = world.WorldPlacePlayer();
            return Logged(() => { while (place.MoveNext()) { } });
        }

        internal static Item Cone() { return Utils.Create("trafficconehat", new Vector3(), 0f).GetComponent<Item>(); }

        internal static Transform Head(Body body) { return body.LimbByName("Head").transform; }
    }

    public class HatsTests
    {
        /// <summary>
        /// Touching LoadLog makes sure the one-time load has run before any test body.
        /// </summary>
        public HatsTests() { Assert.NotNull(Host.LoadLog); }

        [Fact]
        public void LoadBindsSettingsRegistersAndLogs()
        {
            Assert.Contains("[Info:Hats Hats Hats] Hats Hats Hats 1.0.2 loaded.", Host.LoadLog);
            Assert.True(Host.RegisteredAtLoad);
            var config = Chainloader.PluginInfos["hatshatshats"].Instance.Config;
            Assert.True(config.TryGetEntry("Santa Hat", "GiveOnNewRun", out ConfigEntry<bool> _));
            Assert.True(config.TryGetEntry("Traffic Cone", "FindAndBuy", out ConfigEntry<bool> _));
            Assert.True(config.TryGetEntry("Interpretation", "FitToReskin", out ConfigEntry<bool> _));
            foreach (var key in new[] { "ExpieX", "ExpieY", "MilkyX", "MilkyY", "DuneX", "DuneY" })
                Assert.True(config.TryGetEntry("Interpretation", key, out ConfigEntry<float> _), key);
        }

        [Fact]
        public void HatIdLoadsTheBuiltHat()
        {
            var hat = Resources.Load<GameObject>("trafficconehat");
            Assert.Equal("trafficconehat", hat.GetComponent<Item>().id);
            // A second load returns the same object, so the prefab is built once and then kept.
            Assert.Same(hat, Resources.Load<GameObject>("trafficconehat"));
            var swap = hat.GetComponent<WearableSpriteSwap>();
            Assert.Equal(2, swap.sprites.Count);
            Assert.Same(swap.sprites[0], hat.GetComponent<SpriteRenderer>().sprite);
            Assert.Equal(22, swap.sprites[0].texture.width);
            Assert.Equal(24, swap.sprites[0].texture.height);
            var spawned = Host.Cone();
            // Create instantiates a copy, and the copy keeps the id because component fields are
            // copied with it.
            Assert.NotSame(hat, spawned.gameObject);
            Assert.Equal("trafficconehat", spawned.id);
        }

        [Fact]
        public void HatArtIsPaintedAndFitted()
        {
            var hat = Resources.Load<GameObject>("trafficconehat");
            var swap = hat.GetComponent<WearableSpriteSwap>();
            var tex = swap.sprites[0].texture;
            var px = tex.GetPixels32();
            // Pixels are stored row by row, so (9, 16) is entry 16 * 22 + 9 = 361.
            Color32 At(int x, int y) { return px[y * tex.width + x]; }
            Assert.Equal((244, 122, 32, 255), (At(9, 16).r, At(9, 16).g, At(9, 16).b, At(9, 16).a));
            Assert.Equal((242, 242, 242), (At(10, 18).r, At(10, 18).g, At(10, 18).b));
            Assert.Equal((38, 38, 43), (At(2, 9).r, At(2, 9).g, At(2, 9).b));
            Assert.Equal(0, At(0, 0).a);
            Assert.Equal(FilterMode.Point, tex.filterMode);
            Assert.Equal(TextureWrapMode.Clamp, tex.wrapMode);
            // Sprite.Create keeps the pivot in pixels: (11, 9) on the 22 by 24 rect is the
            // fraction (0.5, 0.375), and Milky's pivot sits one pixel left and one down.
            Assert.Equal(new Vector2(11f, 9f), swap.sprites[0].pivot);
            Assert.Equal(new Vector2(10f, 8f), swap.sprites[1].pivot);
            var box = hat.GetComponent<BoxCollider2D>();
            // Read at 8 pixels per unit, as the head offsets below are, the collider is 17 by 13
            // pixels, shifted half a pixel left and 6.5 up.
            Assert.Equal(new Vector2(2.125f, 1.625f), box.size);
            Assert.Equal(new Vector2(-0.0625f, 0.8125f), box.offset);
        }

        [Fact]
        public void OtherLoadsGoOnDownTheChain()
        {
            // The cone asset is a GameObject, so asking for its path as a Sprite gives null.
            Assert.Null(Resources.Load<Sprite>("trafficconehat"));
            Assert.Null(Resources.Load<GameObject>("nosuchhat"));
            // The game's own hat and the earlier override's asset both still load, so the mod's
            // override passes other paths down the chain.
            Assert.Equal("holidayhat", Resources.Load<GameObject>("holidayhat").GetComponent<Item>().id);
            Assert.Same(EarlierOverride.Asset, Resources.Load<GameObject>("earlier"));
        }

        [Fact]
        public void SetupRegistersTheHatOnce()
        {
            // A repeat setup must not add the cone to the pool twice; Assert.Single with an item
            // checks that exactly one entry equals it.
            Item.SetupItems();
            var s = Item.GlobalItems["trafficconehat"];
            Assert.Equal(("Traffic Cone", 0.4f, 0.4f, 6, "Head", "hat"), (s.fullName, s.wearableArmor, s.weight, s.value, s.desiredWearLimb, s.wearSlotId));
            Assert.StartsWith("A traffic cone.", s.description);
            Assert.Single(ItemLootPool.pool["utility"], "trafficconehat");
        }

        [Fact]
        public void FindAndBuyDecidesTheLootPool()
        {
            Host.With("hatshatshats", "Traffic Cone", "FindAndBuy", false, () =>
            {
                // With FindAndBuy off, setup takes the cone out of the loot pool but keeps it in
                // the item table.
                Item.SetupItems();
                Assert.DoesNotContain("trafficconehat", ItemLootPool.pool["utility"]);
                Assert.True(Item.GlobalItems.ContainsKey("trafficconehat"));
            });
            Item.SetupItems();
            Assert.Single(ItemLootPool.pool["utility"], "trafficconehat");
        }

        /// <summary>
        /// Keys match regardless of case, the mod renames the game's holiday hat, and unknown keys
        /// fall through to the game, which echoes the key back.
        /// </summary>
        [Theory]
        [InlineData("trafficconehat", "Traffic Cone")]
        [InlineData("TrafficConeHat", "Traffic Cone")]
        [InlineData("trafficconehatdsc", "A traffic cone. Worn on the head, it says \"caution\" louder than any words could.")]
        [InlineData("holidayhat", "Santa Hat")]
        [InlineData("holidayhatdsc", "A festive hat, for the season.")]
        [InlineData("nosuchitem", "nosuchitem")]
        public void ItemTextAnswersTheHats(string key, string text)
        {
            Assert.Equal(text, Locale.GetItem(key));
        }

        [Fact]
        public void SpawnSuggestsTheHatOnce()
        {
            var console = new GameObject("Console").AddComponent<ConsoleScript>();
            // Awake has already registered spawn entities once, so this second call checks that
            // the cone is still suggested only once.
            console.RegisterSpawnEntities();
            Assert.Single(console.SearchExact("spawn").argAutofill[0], "trafficconehat");
        }

        [Fact]
        public void NewRunWearsTheSantaHat()
        {
            var body = Host.Player(0);
            Assert.Contains("Santa hat on.", Host.PlaceOnRun(body, 0, WorldGeneration.OverrideSceneType.None));
            Assert.Equal(new[] { "holidayhat" }, Host.Head(body).Cast<Transform>().Select(t => t.gameObject.name));
        }

        [Fact]
        public void SantaHatIsCarriedWhenTheSlotIsTaken()
        {
            // The cone is worn first, so the hat slot is taken and the Santa hat is carried
            // instead.
            var body = Host.Player(0);
            var cone = Host.Cone();
            body.WearWearable(cone);
            Assert.Contains("Santa hat given (the hat slot was taken).", Host.PlaceOnRun(body, 0, WorldGeneration.OverrideSceneType.None));
            // The body's children are Head, Torso and the carried hat, and only the hat has an
            // Item.
            var santa = body.transform.Cast<Transform>().Select(t => t.GetComponent<Item>()).Single(i => i != null);
            Assert.Equal("holidayhat", santa.id);
            Assert.False(body.HasWearable(santa));
            Assert.True(body.HasWearable(cone));
        }

        [Theory]
        [InlineData(1, WorldGeneration.OverrideSceneType.None, true)]
        [InlineData(0, WorldGeneration.OverrideSceneType.Tutorial, true)]
        [InlineData(0, WorldGeneration.OverrideSceneType.None, false)]
        public void NoSantaHatOffTheStartOfARun(int depth, WorldGeneration.OverrideSceneType scene, bool give)
        {
            var body = Host.Player(0);
            // Each case breaks a single condition (depth past 0, the tutorial scene, or the
            // setting off), and any one of them leaves the head empty and the body with just its
            // two limbs.
            Host.With("hatshatshats", "Santa Hat", "GiveOnNewRun", give, () => Host.PlaceOnRun(body, depth, scene));
            Assert.Empty(Host.Head(body));
            Assert.Equal(2, body.transform.Cast<Transform>().Count());
        }

        [Theory]
        [InlineData(0, 2f, 0f)]
        [InlineData(1, 0f, 1f)]
        [InlineData(2, -1f, 2f)]
        public void HeadWearablesSitAtTheCharactersOffset(int character, float x, float y)
        {
            var body = Host.Player(character);
            var cone = Host.Cone();
            body.WearWearable(cone);
            // The offset is in pixels over 8; for example, Dune (2) at (-1, 2) pixels is (-0.125,
            // 0.25).
            var want = new Vector3(x / 8f, y / 8f, 0f);
            Assert.Equal(want, cone.transform.localPosition);
            // Moving the cone and running a frame checks that the offset is set again on each
            // Update, not only when the cone is put on.
            cone.transform.localPosition = new Vector3(1f, 1f, 0f);
            Engine.Frame(0.5f);
            Assert.Equal(want, cone.transform.localPosition);
        }

        [Theory]
        [InlineData("interpretation", "General", "Enabled")]
        [InlineData("interpretation", "Characters", "Expie")]
        [InlineData("hatshatshats", "Interpretation", "FitToReskin")]
        public void FitOffSnapsToTheHeadOrigin(string guid, string section, string key)
        {
            var body = Host.Player(0);
            var cone = Host.Cone();
            body.WearWearable(cone);
            Assert.NotEqual(new Vector3(), cone.transform.localPosition);
            // Turning off Interpretation's master switch, its switch for Expie (character 0), or
            // the mod's FitToReskin puts the cone back at the head origin on the next frame.
            Host.With(guid, section, key, false, () => Engine.Frame(0.5f));
            Assert.Equal(new Vector3(), cone.transform.localPosition);
        }
    }
}
