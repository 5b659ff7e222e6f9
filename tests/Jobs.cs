using System;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using LootableMusicTapes;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using static LethalLib.Modules.Levels.LevelTypes;

// The plug-in holds static state: it is loaded once, as the example loads it, and the tests run in this one class.
public class Jobs
{
    /// <summary>
    /// One row per scrap item in registration order, so row i is cassette number i and its
    /// songIndex; the tests expect creditsWorth and scrapValue to be maxValue - 5, e.g. 30 - 5 = 25
    /// for Nazare.
    /// </summary>
    private static readonly (string title, string song, int rarity, int minValue, int maxValue, Levels.LevelTypes moons)[] Cassettes =
    {
        ("Nazare", "na-zare", 65, 20, 30, ExperimentationLevel),
        ("Last Christmas", "lastchristmas", 60, 20, 30, Vanilla),
        ("Stayin Alive", "stayinalive", 61, 25, 35, VowLevel),
        ("Mamas Dont", "mammasdont", 68, 25, 35, AssuranceLevel),
        ("Shadilay", "shadilay", 67, 30, 40, MarchLevel),
        ("Hound Dog", "hounddog", 54, 35, 45, AssuranceLevel),
        ("White Christmas", "whitechristmas", 52, 40, 50, TitanLevel),
        ("Sleepwalk", "sleepwalk", 51, 45, 55, OffenseLevel),
        ("Out Of Touch", "outoftouch", 45, 50, 60, ExperimentationLevel),
        ("Feliz Navidad", "feliznavidad", 43, 55, 65, RendLevel),
        ("Its Raining Men", "itsrainingmen", 48, 60, 70, VowLevel),
        ("Time After Time", "timeaftertime", 45, 65, 75, Vanilla),
        ("Livin On A Prayer", "livinonaprayer", 43, 70, 80, MarchLevel),
        ("Heartache", "heartache", 41, 75, 85, OffenseLevel),
        ("Kletka", "kletka", 40, 80, 90, RendLevel),
        ("Country Roads", "countryroads", 35, 85, 95, AssuranceLevel),
        ("Total Eclipse", "totaleclipse", 27, 90, 100, VowLevel),
        ("I Need A Hero", "ineedahero", 27, 90, 100, VowLevel),
        ("Danger Zone", "dangerzone", 23, 95, 115, TitanLevel),
        ("Roundabout", "roundabout", 14, 100, 110, ExperimentationLevel),
        ("Konchitsya", "konchitsya", 8, 110, 130, Vanilla),
        ("Worstband", "worstband", 40, 25, 35, Vanilla),
        ("Mr.Square", "mrsquare", 30, 79, 89, AssuranceLevel),
    };

    /// <summary>
    /// A static initializer runs before the first test's instance exists, so Host.Load runs once
    /// for the whole class and its console lines are kept here.
    /// </summary>
    private static readonly string[] loadLog = Capture(Host.Load);
    /// <summary>
    /// Counts Setup calls and is never reset; xUnit runs the tests of one class one at a time, so
    /// the increment is not raced.
    /// </summary>
    private static int place;

    /// <summary>
    /// Console.Out is restored in finally even if the action throws, and the output is split into
    /// lines with the empty ones dropped.
    /// </summary>
    private static string[] Capture(Action action)
    {
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(console); }
        return log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    // A Walkman of its own, and a player looking at it from `distance` away, holding the cassette numbered `song`.
    private static (CassettePlayer walkman, Cassette cassette, PlayerControllerB player) Setup(int song = 0, float distance = 2)
    {
        // Each setup sits 10 units further along x: the first gets the Walkman at (10, 0, 0), the
        // cassette at (10, 0, -1) and the camera at (10, 0, -2), facing +z toward the Walkman.
        float x = ++place * 10;
        var walkman = Host.Spawn<CassettePlayer>(LootableMusicTapesBase.cassettePlayerPrefab, new Vector3(x, 0, 0));
        var player = Host.Player(new Vector3(x, 0, -distance));
        var cassette = Host.Spawn<Cassette>(Items.scrapItems[song].item.spawnPrefab, new Vector3(x, 0, -1));
        Host.Grab(player, cassette);
        return (walkman, cassette, player);
    }

    [Fact]
    public void LoadingPutsTheWalkmanInTheShopAndTheCassettesInTheScrap()
    {
        var shopItem = Assert.Single(Items.shopItems);
        var walkman = shopItem.item;
        Assert.Equal((35, 35, 25, 50, 60), (shopItem.price, walkman.creditsWorth, walkman.minValue, walkman.maxValue, walkman.highestSalePercentage));
        var player = walkman.spawnPrefab.GetComponent<CassettePlayer>();
        Assert.Same(walkman, player.itemProperties);
        Assert.Equal(new[] { "walkman-insert", "walkman-eject", "walkman-play", "walkman-stop", "walkman-close" },
            new[] { player.insert, player.eject, player.play, player.stop, player.close }.Select(clip => clip.name));
        Assert.Equal(Cassettes.Length, Items.scrapItems.Count);
        for (int i = 0; i < Cassettes.Length; i++)
        {
            var (title, song, rarity, minValue, maxValue, moons) = Cassettes[i];
            var scrap = Items.scrapItems[i];
            var item = scrap.item;
            Assert.Equal((rarity, moons), (scrap.rarity, scrap.spawnLevels));
            // itemId runs from 973 for row 0 to 995 for row 22.
            Assert.Equal(("Cassette - " + title, 973 + i, minValue, maxValue, maxValue - 5, true, false),
                (item.itemName, item.itemId, item.minValue, item.maxValue, item.creditsWorth, item.isScrap, item.isConductiveMetal));
            var cassette = item.spawnPrefab.GetComponent<Cassette>();
            Assert.Equal((item, i, title, maxValue - 5), (cassette.itemProperties, cassette.songIndex, cassette.cassetteName, cassette.scrapValue));
            // The scan node may sit on a child object, which GetComponentInChildren also searches.
            var node = item.spawnPrefab.GetComponentInChildren<ScanNodeProperties>();
            Assert.Equal((2, 15, true, 2, -1), (node.minRange, node.maxRange, node.requiresLineOfSight, node.nodeType, node.creatureScanID));
            Assert.Equal(song, CassettePlayer.cassetteSongs[i].name);
        }
        // Order counts: every cassette prefab in row order, then the Walkman's.
        Assert.Equal(Items.scrapItems.Select(scrap => scrap.item.spawnPrefab).Append(walkman.spawnPrefab), NetworkPrefabs.prefabs);
        Assert.Contains("[Info: taldelin.lootablemusictapes] Lootable Music Tapes started successfully!", loadLog);
    }

    [Fact]
    public void ASongAddedByAnotherModPlaysInAWalkman()
    {
        // cassetteSongs is static, so this song stays in the list for later tests; the tests that
        // need the list's end read Count when they run, so test order does not shift them.
        LootableMusicTapesBase.AddNewSong(new AudioClip { name = "another-mods-song" });
        var (walkman, _, _) = Setup();
        // The last index is the song just added; the insert skips the cassette object entirely.
        walkman.InsertCassetteSyncWithServer(CassettePlayer.cassetteSongs.Count - 1);
        Assert.Contains("cassetteplayeritem plays another-mods-song", Capture(() => walkman.ItemActivate(true)));
    }

    [Fact]
    public void ASpawnedCassetteShowsItsTooltips()
    {
        var (_, cassette, _) = Setup(1);
        Assert.Equal(new[] { "Insert into Walkman : [LMB]", "Inspect : [Z]" }, cassette.itemProperties.toolTips);
        Assert.Equal("Grab Cassette - Last Christmas : [E]", cassette.customGrabTooltip);
    }

    [Fact]
    public void AHeldCassetteUsedAtAWalkmanGoesIn()
    {
        var (walkman, cassette, _) = Setup(3);
        var log = Capture(() => cassette.ItemActivate(true));
        Assert.Contains("cassetteplayeritem plays walkman-insert", log);
        // The plain field and the network variable both hold 3, the cassette's number.
        Assert.Equal((true, 3, 3), (walkman.insertedCassette, walkman._audioIndex, walkman.audioIndex.Value));
        Assert.Same(CassettePlayer.cassetteSongs[3], walkman.song);
        Assert.Same(walkman.transform, cassette.transform.parent);
    }

    [Theory]
    [InlineData("not held"), InlineData("not the owner's"), InlineData("looking elsewhere"), InlineData("too far"), InlineData("Walkman full")]
    public void ACassetteStaysOut(string reason)
    {
        var (walkman, cassette, player) = Setup(0, reason == "too far" ? 6 : 2);
        if (reason == "not held") cassette.playerHeldBy = null;
        // A copy made with Instantiate never goes through NetworkObject.Spawn, and Instantiate
        // copies only public fields, not the IsOwner property, so the held cassette is not owned.
        if (reason == "not the owner's") Host.Grab(player, cassette = GameObject.Instantiate(cassette.itemProperties.spawnPrefab).GetComponent<Cassette>());
        if (reason == "looking elsewhere") player.gameplayCamera.transform.forward = new Vector3(0, 1, 0);
        // Cassette 1 is already in, so cassette 0 finds the Walkman full.
        if (reason == "Walkman full") walkman.InsertCassetteSyncWithServer(1);
        int before = walkman.audioIndex.Value;
        cassette.ItemActivate(true);
        Assert.Equal(before, walkman.audioIndex.Value);
        Assert.Null(cassette.transform.parent);
    }

    [Fact]
    public void UsingTheWalkmanPlaysTheSongUntilUsedAgainOrTheSongEnds()
    {
        var (walkman, cassette, _) = Setup(2);
        cassette.ItemActivate(true);
        // The first use clicks play and then starts the cassette's song; the second stops the
        // speaker and clicks stop.
        Assert.Equal(new[] { "cassetteplayeritem plays walkman-play", "cassetteplayeritem plays stayinalive" }, Capture(() => walkman.ItemActivate(true)));
        Assert.True(walkman.isPlayingMusic);
        Assert.Equal(new[] { "cassetteplayeritem stops", "cassetteplayeritem plays walkman-stop" }, Capture(() => walkman.ItemActivate(true)));
        Assert.False(walkman.isPlayingMusic);
        walkman.ItemActivate(true);
        // 720 frames of 0.25 s are 180 s; the test expects the song to have ended by then, its
        // last line being the stop click.
        Assert.Equal("cassetteplayeritem plays walkman-stop", Capture(() => Host.Frames(walkman, 4 * 180)).Last());
        Assert.False(walkman.isPlayingMusic);
    }

    [Fact]
    public void AnEmptyWalkmanClicksStopThenPlayAndPlaysNoMusic()
    {
        var (walkman, _, _) = Setup();
        // With no cassette each use still toggles, clicking stop, play, stop, while no song line
        // appears.
        Assert.Equal(new[] { "cassetteplayeritem plays walkman-stop", "cassetteplayeritem plays walkman-play", "cassetteplayeritem plays walkman-stop" },
            Capture(() => { walkman.ItemActivate(true); walkman.ItemActivate(true); walkman.ItemActivate(true); }));
        Assert.False(walkman.isPlayingMusic);
    }

    [Fact]
    public void APlayingWalkmanMakesANoiseEverySecondWhoseCountRisesUntilStopped()
    {
        var (walkman, cassette, _) = Setup();
        string Noise(int times) => $"Noise at {walkman.transform.position}: range 16, loudness 0.9, times {times}, id 5";
        string[] Frames(int count) => Capture(() => Host.Frames(walkman, count));
        cassette.ItemActivate(true);
        walkman.ItemActivate(true);
        // Six frames, 1.5 s, give two noises with the count rising 1, 2; after a stop the count
        // restarts at 1.
        Assert.Equal(new[] { Noise(1), Noise(2) }, Frames(6));
        walkman.ItemActivate(true);
        Assert.Empty(Frames(8));
        walkman.ItemActivate(true);
        Assert.Equal(new[] { Noise(1) }, Frames(5));
    }

    [Fact]
    public void GrabbingTheCassetteBackEjectsIt()
    {
        var (walkman, cassette, player) = Setup();
        cassette.ItemActivate(true);
        walkman.ItemActivate(true);
        var log = Capture(() => Host.Grab(player, cassette));
        Assert.Equal("cassetteplayeritem plays walkman-stop", log.Last());
        Assert.Equal((false, false, null, -1, -1), (walkman.isPlayingMusic, walkman.insertedCassette, walkman.song, walkman._audioIndex, walkman.audioIndex.Value));
        // The cassette ends under the props container that Host.Load gave StartOfRound.
        Assert.Same(StartOfRound.Instance.propsContainer, cassette.transform.parent);
    }

    [Fact]
    public void EveryPlayerHearsTheInsertAndEjectThroughTheRpcs()
    {
        var (walkman, _, _) = Setup();
        // The host is server and client in one, so the server RPC's effect shows at once.
        walkman.InsertCassetteServerRpc(4);
        Assert.Equal((true, 4), (walkman.insertedCassette, walkman.audioIndex.Value));
        Assert.Same(CassettePlayer.cassetteSongs[4], walkman.song);
        walkman.InsertCassetteServerRpc(5);
        Assert.Equal(4, walkman.audioIndex.Value);
        walkman.EjectCassetteServerRpc();
        Assert.Equal((false, -1, null), (walkman.insertedCassette, walkman.audioIndex.Value, walkman.song));
    }

    [Fact]
    public void AnIndexOutsideTheSongListIsIgnored()
    {
        var (walkman, _, _) = Setup();
        int outside = CassettePlayer.cassetteSongs.Count;
        // Neither the direct insert nor a straight write to the network variable plays or logs
        // anything.
        Assert.Empty(Capture(() => { walkman.InsertCassetteSyncWithServer(outside); walkman.audioIndex.Value = outside; }));
        Assert.Equal((false, null), (walkman.insertedCassette, walkman.song));
    }

    [Fact]
    public void TheRpcsDoNothingWhileTheNetworkIsNotListening()
    {
        var (walkman, _, _) = Setup();
        // The singleton is shared by every test, so finally restores listening even when an assert
        // fails.
        NetworkManager.Singleton.IsListening = false;
        try
        {
            walkman.InsertCassetteServerRpc(0);
            walkman.InsertCassetteClientRpc(0);
            Assert.False(walkman.insertedCassette);
            // This call inserts whether or not the network is listening, which the final assert
            // relies on to show that the eject RPCs did nothing.
            walkman.InsertCassetteSyncWithServer(0);
            walkman.EjectCassetteServerRpc();
            walkman.EjectCassetteClientRpc();
            Assert.True(walkman.insertedCassette);
        }
        finally
        {
            NetworkManager.Singleton.IsListening = true;
        }
    }

    [Fact]
    public void PocketingACassetteHidesItAndEquippingShowsIt()
    {
        var (_, cassette, _) = Setup();
        cassette.PocketItem();
        Assert.False(cassette.gameObject.activeSelf);
        cassette.EquipItem();
        Assert.True(cassette.gameObject.activeSelf);
    }
}
