// Replacement for LethalLib's registries: what a mod registers is kept in public lists,
// which the game's moons, terminal and network manager read.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class Levels
    {
        [Flags]
        public enum LevelTypes
        {
            ExperimentationLevel = 1,
            AssuranceLevel = 2,
            VowLevel = 4,
            OffenseLevel = 8,
            MarchLevel = 16,
            RendLevel = 32,
            TitanLevel = 64,
            Vanilla = 127,
        }
    }

    public static class Items
    {
        public record ScrapItem(Item item, int rarity, Levels.LevelTypes spawnLevels);
        public record ShopItem(Item item, int price);

        public static readonly List<ScrapItem> scrapItems = new List<ScrapItem>();
        public static readonly List<ShopItem> shopItems = new List<ShopItem>();

        /// <summary>
        /// Registering here only appends to the list; LethalLib itself also adds the item to the
        /// moons' spawn tables when levels load.
        /// </summary>
        public static void RegisterScrap(Item spawnableItem, int rarity, Levels.LevelTypes levelFlags) =>
            scrapItems.Add(new ScrapItem(spawnableItem, rarity, levelFlags));

        public static void RegisterShopItem(Item shopItem, int price) => shopItems.Add(new ShopItem(shopItem, price));
    }

    public static class NetworkPrefabs
    {
        public static readonly List<GameObject> prefabs = new List<GameObject>();

        public static void RegisterNetworkPrefab(GameObject prefab) => prefabs.Add(prefab);
    }
}
