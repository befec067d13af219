/*
 * Runs as the mod's entry point: on load it binds five settings under "General", builds the remote
 * through RemoteFactory, lists it in the store at the configured price, then patches StartOfRound.
 * The order in Awake matters, because RemoteFactory.Create reads Plugin.Price. Later,
 * ApplyVanillaAssets reads Plugin.RemoteItem and Plugin.Log, so both must be set before any
 * patched StartOfRound method runs. The two postfixes hand work to RemoteFactory and SwapNetwork
 * once the game's round object exists.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using LethalLib.Modules;
using UnityEngine;

namespace SwapRemoteMod
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "torrador.swapremote";
        public const string Name = "SwapRemote";
        public const string Version = "1.0.0";

        /// <summary>
        /// Assigned first in Awake, since the factory, the patches and the reflection helpers all
        /// log through it.
        /// </summary>
        internal static ManualLogSource Log;
        /// <summary>
        /// Set once in Awake; the asset pass skips this item when searching for a material and
        /// copies borrowed sounds onto it.
        /// </summary>
        internal static Item RemoteItem;

        internal static ConfigEntry<int> Price;
        internal static ConfigEntry<int> Uses;
        internal static ConfigEntry<float> ChargeTime;
        internal static ConfigEntry<float> Cooldown;
        internal static ConfigEntry<bool> AllowInsideOutside;

        private void Awake()
        {
            Log = Logger;
            Price = Config.Bind("General", "Price", 120, "Store price in credits. Everyone in the lobby should use the same value.");
            Uses = Config.Bind("General", "Uses", 1, "How many swaps a remote has before it's used up. (The host's setting is the one that counts.)");
            ChargeTime = Config.Bind("General", "ChargeTime", 1f, "Seconds the button beeps before the swap happens.");
            Cooldown = Config.Bind("General", "Cooldown", 10f, "Seconds between swaps when a remote has more than one use.");
            AllowInsideOutside = Config.Bind("General", "SwapBetweenInsideAndOutside", true, "Allow swapping with someone on the other side of the facility doors (inside vs outside/ship). (Host's setting counts.)");

            // Must come after the Config.Bind calls, because Create reads Price.Value for the
            // item's creditsWorth.
            RemoteItem = RemoteFactory.Create();
            // The price is read once here, so an edited config value takes effect only when the
            // plugin loads again.
            Items.RegisterShopItem(RemoteItem, Price.Value);

            // PatchAll is given only the Patches type, so only the two postfixes declared there
            // are applied.
            new Harmony(Guid).PatchAll(typeof(Patches));
            Log.LogInfo($"{Name} {Version} loaded.");
        }
    }

    [HarmonyPatch]
    internal static class Patches
    {
        // After StartOfRound.Awake runs, bind the vanilla assets the remote borrows.
        [HarmonyPatch(typeof(StartOfRound), "Awake"), HarmonyPostfix]
        private static void StartOfRoundAwake(StartOfRound __instance) => RemoteFactory.ApplyVanillaAssets(__instance);

        // Register the network handler once StartOfRound starts.
        [HarmonyPatch(typeof(StartOfRound), "Start"), HarmonyPostfix]
        private static void StartOfRoundStart() => SwapNetwork.Register();
    }
}
