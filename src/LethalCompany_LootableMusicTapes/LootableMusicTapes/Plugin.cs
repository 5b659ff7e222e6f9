/*
 * BepInEx entry point that builds every item from an asset bundle during Awake. It attaches a
 * CassettePlayer to the walkman prefab, sets its prices and sounds, and creates the song list
 * before registering 23 cassette scrap items, each tied to a song index. The walkman is then
 * registered as a shop item and network prefab, RuntimeInitializeOnLoadMethod methods in this
 * assembly are invoked by reflection, and Harmony patches are applied last.
 */
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLib.Modules;
using System.Collections.Generic;
using System.Reflection;
using Unity.Netcode;
using UnityEngine;
using static LethalLib.Modules.Levels;

namespace LootableMusicTapes
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class LootableMusicTapesBase : BaseUnityPlugin
    {
        // Mod info:
        private const string modGUID = "taldelin.lootablemusictapes";
        private const string modName = "Lootable Music Tapes";
        private const string modVersion = "1.0.1";

        // Init
        private readonly Harmony harmony = new Harmony(modGUID);
        /// <summary>
        /// Holds the first instance only; later Awake calls do not replace it.
        /// </summary>
        private static LootableMusicTapesBase Instance;
        internal ManualLogSource logSource;
        private static string bundlePath = "";

        // Items
        public static GameObject cassettePlayerPrefab;

        // On awake
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }

            // Logging
            logSource = BepInEx.Logging.Logger.CreateLogSource(modGUID);

            // Load asset bundle
            bundlePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this.Info.Location), "cassetteitem");
            // The bundle file "cassetteitem" must sit in the same folder as the plugin DLL.
            Assets.LoadAssetBundle(bundlePath);
            AssetBundle assetBundle = Assets.GetBundle();

            // Cassette Player
            Item cassettePlayerPrefab = assetBundle.LoadAsset<Item>("cassetteplayeritem");
            // The local Item here shadows the static cassettePlayerPrefab field, which only
            // receives its spawnPrefab near the end of Awake. Adding the component to the spawn
            // prefab gives every spawned walkman a CassettePlayer.
            CassettePlayer cassetteScript = cassettePlayerPrefab.spawnPrefab.AddComponent<CassettePlayer>();
            cassetteScript.itemProperties = cassettePlayerPrefab;
            // Shop price 35 matches the price passed to RegisterShopItem below.
            cassetteScript.itemProperties.creditsWorth = 35;
            cassetteScript.itemProperties.minValue = 25;
            cassetteScript.itemProperties.maxValue = 50;
            cassetteScript.itemProperties.highestSalePercentage = 60;

            // Walkman - all of the sounds
            cassetteScript.insert = assetBundle.LoadAsset<AudioClip>("walkman-insert");
            cassetteScript.eject = assetBundle.LoadAsset<AudioClip>("walkman-eject");
            cassetteScript.play = assetBundle.LoadAsset<AudioClip>("walkman-play");
            cassetteScript.stop = assetBundle.LoadAsset<AudioClip>("walkman-stop");
            cassetteScript.close = assetBundle.LoadAsset<AudioClip>("walkman-close");

            // The list must exist before the cassette calls because each one appends its clip, so
            // the songIndex arguments 0 to 22 have to follow call order: the fourth call passes 3
            // and its clip lands at position 3.
            CassettePlayer.cassetteSongs = new List<AudioClip>();

            // Cassette - Nazare
            CreateCassetteItem(0, assetBundle, "cassettenazareitem", 973, "na-zare", 65, 20, 30, LevelTypes.ExperimentationLevel);

            // Cassette - Last Christmas
            CreateCassetteItem(1, assetBundle, "cassettelastchristmasitem", 974, "lastchristmas", 60, 20, 30, LevelTypes.Vanilla);

            // Cassette - Stayin Alive
            CreateCassetteItem(2, assetBundle, "cassettestayinaliveitem", 975, "stayinalive", 61, 25, 35, LevelTypes.VowLevel);

            // Cassette - Mamas Dont
            CreateCassetteItem(3, assetBundle, "cassettemammasdontitem", 976, "mammasdont", 68, 25, 35, LevelTypes.AssuranceLevel);

            // Cassette - Shadilay
            CreateCassetteItem(4, assetBundle, "cassetteshadilayitem", 977, "shadilay", 67, 30, 40, LevelTypes.MarchLevel);

            // Cassette - Hound Dog
            CreateCassetteItem(5, assetBundle, "cassettehounddogitem", 978, "hounddog", 54, 35, 45, LevelTypes.AssuranceLevel);

            // Cassette - White Christmas
            CreateCassetteItem(6, assetBundle, "cassettewhitechristmasitem", 979, "whitechristmas", 52, 40, 50, LevelTypes.TitanLevel);

            // Cassette - Sleepwalk
            CreateCassetteItem(7, assetBundle, "cassettesleepwalkitem", 980, "sleepwalk", 51, 45, 55, LevelTypes.OffenseLevel);

            // Cassette - Out Of Touch
            CreateCassetteItem(8, assetBundle, "cassetteoutoftouchitem", 981, "outoftouch", 45, 50, 60, LevelTypes.ExperimentationLevel);

            // Cassette - Feliz Navidad
            CreateCassetteItem(9, assetBundle, "cassettefeliznavidaditem", 982, "feliznavidad", 43, 55, 65, LevelTypes.RendLevel);

            // Cassette - Its Raining Men
            CreateCassetteItem(10, assetBundle, "cassetteitsrainingmenitem", 983, "itsrainingmen", 48, 60, 70, LevelTypes.VowLevel);

            // Cassette - Time After Time
            CreateCassetteItem(11, assetBundle, "cassettetimeaftertimeitem", 984, "timeaftertime", 45, 65, 75, LevelTypes.Vanilla);

            // Cassette - Livin On A Prayer
            CreateCassetteItem(12, assetBundle, "cassettelivinonaprayeritem", 985, "livinonaprayer", 43, 70, 80, LevelTypes.MarchLevel);

            // Cassette - Heartache
            CreateCassetteItem(13, assetBundle, "cassetteheartacheitem", 986, "heartache", 41, 75, 85, LevelTypes.OffenseLevel);

            // Cassette - Kletka
            CreateCassetteItem(14, assetBundle, "cassettekletkaitem", 987, "kletka", 40, 80, 90, LevelTypes.RendLevel);

            // Cassette - Country Roads
            CreateCassetteItem(15, assetBundle, "cassettecountryroadsitem", 988, "countryroads", 35, 85, 95, LevelTypes.AssuranceLevel);

            // Cassette - Total Eclipse
            CreateCassetteItem(16, assetBundle, "cassettetotaleclipseitem", 989, "totaleclipse", 27, 90, 100, LevelTypes.VowLevel);

            // Cassette - I Need A Hero
            CreateCassetteItem(17, assetBundle, "cassetteineedaheroitem", 990, "ineedahero", 27, 90, 100, LevelTypes.VowLevel);

            // Cassette - Danger Zone
            CreateCassetteItem(18, assetBundle, "cassettedangerzoneitem", 991, "dangerzone", 23, 95, 115, LevelTypes.TitanLevel);

            // Cassette - Roundabout
            CreateCassetteItem(19, assetBundle, "cassetteroundaboutitem", 992, "roundabout", 14, 100, 110, LevelTypes.ExperimentationLevel);

            // Cassette - Konchitsya
            CreateCassetteItem(20, assetBundle, "cassettekonchitsyaitem", 993, "konchitsya", 8, 110, 130, LevelTypes.Vanilla);

            // Cassette - Worstband
            CreateCassetteItem(21, assetBundle, "cassetteworstbanditem", 994, "worstband", 40, 25, 35, LevelTypes.Vanilla);

            // Cassette - Mr.Square
            CreateCassetteItem(22, assetBundle, "cassettemrsquareitem", 995, "mrsquare", 30, 79, 89, LevelTypes.AssuranceLevel);

            // Register Walkman as shop item
            LethalLib.Modules.Items.RegisterShopItem(cassettePlayerPrefab, 35);

            // Store walkman prefab
            LootableMusicTapesBase.cassettePlayerPrefab = cassettePlayerPrefab.spawnPrefab;

            // Initialize NetworkPrefabs
            var types = Assembly.GetExecutingAssembly().GetTypes();
            // Every type in this assembly is scanned for non-public methods marked
            // RuntimeInitializeOnLoadMethod, and each one found is invoked by hand.
            foreach (var type in types)
            {
                var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                foreach (var method in methods)
                {
                    var attributes = method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false);
                    if (attributes.Length > 0)
                    {
                        // Invoked with no target and no arguments, so each marked method must be
                        // static and parameterless.
                        method.Invoke(null, null);
                    }
                }
            }

            // Register Network Prefab
            NetworkPrefabs.RegisterNetworkPrefab(cassettePlayerPrefab.spawnPrefab);

            // Applies any Harmony patch classes in this assembly, after all items are registered.
            harmony.PatchAll();
            logSource.LogInfo("Lootable Music Tapes started successfully!");
        }

        /// <summary>
        /// Adds a new cassette song.
        /// </summary>
        public static void AddNewSong(AudioClip songClip)
        {
            // Appends at the end, so a clip added after the 23 built-in songs gets index 23; Awake
            // must have created the list first.
            CassettePlayer.cassetteSongs.Add(songClip);
        }

        /// <summary>
        /// Builds one cassette scrap item from bundle assets: attaches a Cassette component,
        /// configures its scan node, appends its clip to the song list and registers the prefab for
        /// network spawning and as scrap with the given rarity and level type.
        /// </summary>
        public void CreateCassetteItem(int songIndex, AssetBundle assetBundle, string itemAssetName, int cassetteItemId, string assetSongName, int rarity, int minValue, int maxValue, Levels.LevelTypes levelType)
        {
            Item cassettePrefab = assetBundle.LoadAsset<Item>(itemAssetName);
            // Awake passes item ids 973 to 995, one per cassette.
            cassettePrefab.itemId = cassetteItemId;
            Cassette cassetteScript = cassettePrefab.spawnPrefab.AddComponent<Cassette>();

            // Configure scan node
            cassettePrefab.spawnPrefab.GetComponentInChildren<ScanNodeProperties>().minRange = 2;
            // Each call returns the same scan node on the prefab or its children; the cassette
            // name is taken from that node's subtext.
            cassettePrefab.spawnPrefab.GetComponentInChildren<ScanNodeProperties>().maxRange = 15;
            cassettePrefab.spawnPrefab.GetComponentInChildren<ScanNodeProperties>().requiresLineOfSight = true;
            cassettePrefab.spawnPrefab.GetComponentInChildren<ScanNodeProperties>().nodeType = 2;
            cassettePrefab.spawnPrefab.GetComponentInChildren<ScanNodeProperties>().creatureScanID = -1;
            string cassetteName = cassettePrefab.spawnPrefab.GetComponentInChildren<ScanNodeProperties>().subText;

            cassetteScript.itemProperties = cassettePrefab;
            cassetteScript.songIndex = songIndex;
            // The clip lands at the index equal to the list's count before the call, which matches
            // songIndex only when calls run in index order.
            AddNewSong(assetBundle.LoadAsset<AudioClip>(assetSongName));
            cassetteScript.cassetteName = cassetteName;
            cassetteScript.itemProperties.itemName = "Cassette - " + cassetteName;
            cassetteScript.itemProperties.minValue = minValue;
            cassetteScript.itemProperties.maxValue = maxValue;
            cassetteScript.itemProperties.isScrap = true;
            cassetteScript.itemProperties.isConductiveMetal = false;
            // Credit worth and initial scrap value are both 5 below the maximum: a cassette with
            // maxValue 30 gets 25.
            cassetteScript.itemProperties.creditsWorth = maxValue - 5;
            cassetteScript.scrapValue = maxValue - 5;

            NetworkPrefabs.RegisterNetworkPrefab(cassettePrefab.spawnPrefab);
            // Rarity weight and level type come straight from the caller, e.g. 65 on the
            // experimentation level for index 0.
            LethalLib.Modules.Items.RegisterScrap(cassettePrefab, rarity, levelType);
        }
    }
}
