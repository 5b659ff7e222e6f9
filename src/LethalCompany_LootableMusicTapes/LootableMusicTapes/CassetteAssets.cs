/*
 * Caches one asset bundle in a static field: the first load reads it from disk, later calls reuse
 * it, and GetBundle returns null until a load has happened.
 */
using BepInEx.Logging;
using UnityEngine;
using static LethalLib.Modules.Levels;

namespace LootableMusicTapes
{
    internal class Assets
    {
        internal static AssetBundle mainAssetBundle;
        private static string[] assetNames = new string[0];
        internal static void LoadAssetBundle(string assetBundlePath)
        {
            if (mainAssetBundle == null)
            {
                mainAssetBundle = AssetBundle.LoadFromFile(assetBundlePath);
            }
            assetNames = mainAssetBundle.GetAllAssetNames();
        }

        internal static AssetBundle GetBundle()
        {
            return mainAssetBundle;
        }
    }
}
