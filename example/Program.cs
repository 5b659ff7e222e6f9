// The start: does BepInEx's and the game's part (the network host, the round, a player) and no more.
// Usage: dotnet run --project example -- [cassette numbers, 0 to 22]
using System;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using LootableMusicTapes;
using Unity.Netcode;
using UnityEngine;

// Must run first: Items' lists start empty, so the two loops below print only what this load
// registered.
Host.Load();
foreach (var shopItem in Items.shopItems)
{
    Console.WriteLine($"Shop: {shopItem.item.itemName} at {shopItem.price} credits");
}
foreach (var scrapItem in Items.scrapItems)
{
    Console.WriteLine($"Scrap: {scrapItem.item.itemName}, rarity {scrapItem.rarity}, on {scrapItem.spawnLevels}");
}

var walkman = Host.Spawn<CassettePlayer>(LootableMusicTapesBase.cassettePlayerPrefab, new Vector3(0, 0, 0));
var player = Host.Player(new Vector3(0, 0, -2));
// `-- 3 5` plays cassette 3, then cassette 5, in the same Walkman, and no argument plays cassette
// 0. A non-number throws FormatException here, and an index outside Items.scrapItems throws at the
// indexer below.
foreach (var number in args.Length > 0 ? args.Select(int.Parse) : new[] { 0 })
{
    var cassette = Host.Spawn<Cassette>(Items.scrapItems[number].item.spawnPrefab, new Vector3(0, 0, -1));
    Host.Grab(player, cassette);
    Console.WriteLine($"-- The player uses {cassette.itemProperties.itemName} looking at the Walkman");
    cassette.ItemActivate(true);
    Console.WriteLine("-- The player uses the Walkman and leaves it on for 3 seconds");
    walkman.ItemActivate(true);
    // 12 frames of 0.25 s each make the 3 seconds announced above.
    Host.Frames(walkman, 12);
    Console.WriteLine("-- The player uses the Walkman again");
    walkman.ItemActivate(true);
    Console.WriteLine("-- The player grabs the cassette back");
    // Grabbing the cassette back ejects it, so the next number in the loop finds the Walkman empty
    // again.
    Host.Grab(player, cassette);
    cassette.PocketItem();
    Console.WriteLine($"-- Pocketed, shown: {cassette.gameObject.activeSelf}");
    cassette.EquipItem();
    Console.WriteLine($"-- Equipped, shown: {cassette.gameObject.activeSelf}");
}

public static class Host
{
    public static void Load()
    {
        new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
        // DiscardHeldObject parents an item here when it is given no parent object.
        new GameObject("StartOfRound").AddComponent<StartOfRound>().propsContainer = new GameObject("Props").transform;
        new GameObject("RoundManager").AddComponent<RoundManager>();
        // Added last because AddComponent runs its Awake at once, so the objects made above
        // already exist when it runs.
        new GameObject("BepInEx").AddComponent<LootableMusicTapesBase>();
    }

    /// <summary>
    /// The steps run in order: Instantiate runs each copy's Awake, Spawn marks its behaviours as
    /// owned and calls OnNetworkSpawn, and Start is called by hand because this engine never calls
    /// it. A prefab without a T makes Start throw NullReferenceException.
    /// </summary>
    public static T Spawn<T>(GameObject prefab, Vector3 position) where T : GrabbableObject
    {
        var spawned = GameObject.Instantiate(prefab);
        spawned.transform.position = position;
        spawned.GetComponent<NetworkObject>().Spawn();
        var item = spawned.GetComponent<T>();
        item.Start();
        return item;
    }

    // The host runs `count` frames of a quarter second each.
    public static void Frames(GrabbableObject item, int count)
    {
        for (int frame = 0; frame < count; frame++)
        {
            Time.deltaTime = 0.25f;
            item.Update();
        }
    }

    public static PlayerControllerB Player(Vector3 cameraPosition)
    {
        var player = new GameObject("Player").AddComponent<PlayerControllerB>();
        player.gameplayCamera = new GameObject("Camera").AddComponent<Camera>();
        player.gameplayCamera.transform.position = cameraPosition;
        return player;
    }

    /// <summary>
    /// Both sides of the link are set before GrabItem, so the item's override already sees its
    /// holder.
    /// </summary>
    public static void Grab(PlayerControllerB player, GrabbableObject item)
    {
        player.currentlyHeldObjectServer = item;
        item.playerHeldBy = player;
        item.GrabItem();
    }
}
