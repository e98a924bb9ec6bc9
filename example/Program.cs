// Plays the host's part: loads the mod as BepInEx would, then drives the game stand-in through a
// new run and prints what each of the mod's jobs gave. The argument picks the character: 0 Expie,
// 1 Milky, 2 Dune.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

// Without an argument character 0 is used, and an argument that is not a whole number makes
// int.Parse throw.
int character = args.Length > 0 ? int.Parse(args[0]) : 0;
// Both assemblies load in one call, so both plug-ins' Awake methods have run and their settings
// are bound before any game code below.
Chainloader.Start(typeof(HatsHatsHats.Plugin).Assembly, typeof(Interpretation.InterpretationPlugin).Assembly);

Item.SetupItems();
var cone = Item.GlobalItems["trafficconehat"];
Console.WriteLine($"Item: {cone.fullName}, {cone.wearSlotId} slot on {cone.desiredWearLimb}, armour {cone.wearableArmor}, value {cone.value}");
Console.WriteLine("Utility pool: " + string.Join(", ", ItemLootPool.pool["utility"]));
foreach (var key in new[] { "trafficconehat", "trafficconehatdsc", "holidayhat", "holidayhatdsc" })
    Console.WriteLine($"Text {key}: {Locale.GetItem(key)}");

var console = new GameObject("Console").AddComponent<ConsoleScript>();
Console.WriteLine("Spawn suggestions: " + string.Join(", ", console.SearchExact("spawn").argAutofill[0]));

// The camera must point at this body before placement, because WorldPlacePlayer moves
// PlayerCamera.main.body.
var body = new GameObject("Player").AddComponent<Body>();
body.charType = character;
new GameObject("Camera").AddComponent<PlayerCamera>().body = body;
var place = new GameObject("World").AddComponent<WorldGeneration>().WorldPlacePlayer();
// Draining the enumerator runs placement to its end without any frame loop.
while (place.MoveNext()) { }

// Utils.Create gives null for an id that nothing loads, and GetComponent would then throw.
var hat = Utils.Create("trafficconehat", body.transform.position, 0f).GetComponent<Item>();
body.AutoPickUpItem(hat);
// Each frame calls Update on every live component in an active object.
for (int i = 0; i < 3; i++) Engine.Frame(0.5f);

var head = body.LimbByName("Head").transform;
Console.WriteLine($"Character {character} wears {string.Join(", ", head.Cast<Transform>().Select(t => t.gameObject.name))}; the cone is {(body.HasWearable(hat) ? "worn" : "carried")}");
var swap = hat.GetComponent<WearableSpriteSwap>();
var box = hat.GetComponent<BoxCollider2D>();
Console.WriteLine($"Cone sprite {swap.sprites[0].rect.width}x{swap.sprites[0].rect.height}, pivots {swap.sprites[0].pivot} and Milky {swap.sprites[1].pivot}, collider {box.size} at {box.offset}");
// Multiplying by 8 turns units back into the pixel offsets the tests expect; for example,
// character 0's 0.25 gives 2 pixels.
foreach (Transform t in head)
    Console.WriteLine($"{t.gameObject.name} sits at {t.localPosition.x * 8f}, {t.localPosition.y * 8f} pixels on the head");
