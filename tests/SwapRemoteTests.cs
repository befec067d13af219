/*
 * Tests the mod as the loader and the game join it: one test a job, then the rules the jobs rest on.
 * The plug-in, the round object and the network host are static, so tests run one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using LethalLib.Modules;
using Unity.Netcode;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SwapRemoteMod.Tests
{
    public class SwapRemoteTests
    {
        /// <summary>
        /// Console output is routed here once for all tests, so log asserts look for text that any
        /// earlier test may also have written.
        /// </summary>
        private static readonly StringWriter Log = new StringWriter();
        private static readonly Item Walkie = VanillaItem("Walkie-talkie", null);
        private static readonly StartOfRound Round;

        static SwapRemoteTests()
        {
            // Redirected before the plug-in loads so its load-time messages are captured too.
            System.Console.SetOut(Log);
            // The host must be running before the plug-in loads, since the first test expects the
            // swap network to register the host's messaging manager and `Hold` spawns network
            // objects.
            new NetworkManager().StartHost();
            new GameObject("Loader").AddComponent(typeof(Plugin));
            // Only the flashlight's material carries a base colour and a normal map; the shovel's
            // material has neither and the walkie has no material at all.
            var lit = new Material((Shader)null);
            lit.SetColor("_BaseColor", Color.white);
            lit.SetTexture("_NormalMap", new Texture2D(1, 1, TextureFormat.RGBA32, false));
            Item flashlight = VanillaItem("Flashlight", lit);
            (flashlight.grabSFX, Walkie.grabSFX) = (Clip("FlashGrab", 1), Clip("WalkieGrab", 1));
            // Clips are made only so they exist by name; the round test expects the beep and swap
            // sounds to be the ones named "ClickBeep" and "ShipTeleport".
            foreach (var (name, seconds) in new[] { ("BeepLoop", 5), ("ClickBeep", 1), ("zap1", 1), ("ShipTeleport", 2) }) Clip(name, seconds);
            var roundObject = new GameObject("Round");
            // Adding the component while the object is inactive holds back its wake-up until the
            // item list below is filled.
            roundObject.SetActive(false);
            Round = roundObject.AddComponent<StartOfRound>();
            Round.allItemsList = ScriptableObject.CreateInstance<AllItemsList>();
            // The leading null entry makes the asset pass meet an empty slot before any real item.
            Round.allItemsList.itemsList.AddRange(new[] { null, VanillaItem("Shovel", new Material((Shader)null)), flashlight, Walkie });
            roundObject.SetActive(true);
            // Called directly so the round start, and with it the vanilla-asset pass, runs before
            // any test.
            Round.Start();
        }

        [Fact]
        public void LoadingBindsSettingsListsTheRemoteAndPatchesTheRound()
        {
            // These are the setting defaults; tests that change `Uses` or `AllowInsideOutside`
            // restore them to these values.
            Assert.Equal((120, 1, 1f, 10f, true), (Plugin.Price.Value, Plugin.Uses.Value, Plugin.ChargeTime.Value, Plugin.Cooldown.Value, Plugin.AllowInsideOutside.Value));
            Assert.Equal(120, Items.ShopItems.Single(s => s.item == Plugin.RemoteItem).price);
            Assert.Same(NetworkManager.Singleton.CustomMessagingManager, AccessTools.Field(typeof(SwapNetwork), "_registered").GetValue(null));
        }

        [Fact]
        public void CreateBuildsThePrefabItemAndIcon()
        {
            Item item = Plugin.RemoteItem;
            var remote = item.spawnPrefab.GetComponent<SwapRemoteItem>();
            var parts = ((List<(Renderer r, Color c)>)AccessTools.Field(typeof(RemoteFactory), "Parts").GetValue(null)).Take(6).Select(p => p.r).ToList();
            Assert.Equal("Body Stripe ButtonBase Button Antenna AntennaTip", string.Join(" ", parts.Select(r => r.name)));
            Assert.All(parts, r => Assert.Equal((item.spawnPrefab.transform, 6, null), (r.transform.parent, r.gameObject.layer, r.GetComponent<Collider>())));
            var node = item.spawnPrefab.GetComponentInChildren<ScanNodeProperties>();
            Assert.Equal(("PhysicsProp", true, "Body Swap Remote", 22, 1f), (item.spawnPrefab.tag, item.spawnPrefab.GetComponent<BoxCollider>().isTrigger, node.headerText, node.gameObject.layer, remote.audioSource.spatialBlend));
            Assert.Equal((item, parts[0], parts[3], parts[5], 120), (remote.itemProperties, remote.mainObjectRenderer, remote.glowParts[0], remote.glowParts[1], item.creditsWorth));
            Color32[] icon = item.itemIcon.texture.GetPixels32();
            // The icon is read as 128 pixels wide, so the first index is pixel (64, 44) and must
            // be clear, and the second is pixel (45, 20) and must be opaque.
            Assert.Equal((0, 255), (icon[44 * 128 + 64].a, icon[20 * 128 + 45].a));
        }

        [Fact]
        public void WakingTheRoundBorrowsVanillaMaterialAndSounds()
        {
            Material body = Plugin.RemoteItem.spawnPrefab.GetComponent<SwapRemoteItem>().mainObjectRenderer.sharedMaterial;
            Assert.Equal(("Swap_Body", 0.32f, null), (body.name, body.GetColor("_BaseColor").r, body.GetTexture("_NormalMap")));
            Assert.Equal((Walkie.grabSFX, "ClickBeep", "ShipTeleport"), (Plugin.RemoteItem.grabSFX, RemoteFactory.BeepClip.name, RemoteFactory.SwapClip.name));
        }

        [Fact]
        public void PressingSwapsHolderAndTeammateAfterTheCharge()
        {
            // The holder stands outside at x = 0 and the teammate inside at x = 1, so a swap shows
            // up as exchanged x values and inside flags.
            PlayerControllerB[] p = Players("outside", "inside");
            SwapRemoteItem remote = Hold(p[0], Plugin.RemoteItem);
            remote.ItemActivate(true);
            Assert.Equal((true, 1f), (remote.audioSource.isPlaying, remote.glowParts[0].sharedMaterial.GetColor("_EmissiveColor").r));
            // At 0.9 s the 1 s charge has not finished, so nothing has moved; 0.2 s more crosses
            // it.
            Run(remote, 0.9f);
            Assert.Equal(0f, p[0].transform.position.x);
            Run(remote, 0.2f);
            Assert.Equal((1f, true, 0f, false), (p[0].transform.position.x, p[0].isInsideFactory, p[1].transform.position.x, p[1].isInsideFactory));
            Assert.Equal((0, true, false), (remote.UsesLeft, remote.itemUsedUp, remote.audioSource.isPlaying));
        }

        [Fact]
        public void OnlyLivingControlledTeammatesOnAnAllowedSideAreChosenAndCooldownAndUsedUpRefuse()
        {
            PlayerControllerB[] p = Players("outside", "dead", "idle", "inside");
            SwapRemoteItem remote = Hold(p[0], RemoteFactory.Create());
            (Plugin.Uses.Value, Plugin.AllowInsideOutside.Value) = (2, false);
            // The only living, controlled teammate is inside while the holder is outside, so with
            // cross-side swaps off the press is refused and costs no use.
            Press(remote);
            Plugin.AllowInsideOutside.Value = true;
            Assert.Equal((0f, 2), (p[0].transform.position.x, remote.UsesLeft));
            Assert.Contains("No teammate to swap with", Log.ToString());
            Press(remote);
            // Pressed during the 10 s cooldown after the first swap, so the holder stays at x = 3
            // with one use left.
            Press(remote);
            Assert.Equal((3f, 1), (p[0].transform.position.x, remote.UsesLeft));
            Run(remote, 10f);
            // After the cooldown this swaps the holder at x = 3 with the teammate now at x = 0,
            // which spends the last use.
            Press(remote);
            Plugin.Uses.Value = 1;
            Run(remote, 10f);
            // With no uses left, activation neither swaps nor starts the charge sound.
            remote.ItemActivate(true);
            Assert.Equal((0f, true, false), (p[0].transform.position.x, remote.itemUsedUp, remote.audioSource.isPlaying));
        }

        [Fact]
        public void WithoutAVanillaMaterialTheAssetPassWarnsAndCompletes()
        {
            var applied = AccessTools.Field(typeof(RemoteFactory), "_assetsApplied");
            // The constructor's round start already set this flag, so it is cleared to let the
            // pass run again.
            applied.SetValue(null, false);
            RemoteFactory.ApplyVanillaAssets(new StartOfRound { allItemsList = ScriptableObject.CreateInstance<AllItemsList>() });
            Assert.Contains("Couldn't find a vanilla material to copy", Log.ToString());
            Assert.True((bool)applied.GetValue(null));
        }

        public class Holder
        {
            public int value = 1, sum;
            public void Add(int a, int b = 5) => sum = a + b;
            public void Fail() => throw new System.Exception("boom");
        }

        /// <summary>
        /// Hides the field with a property returning 2, so reading 1 shows the accessor picks the
        /// field.
        /// </summary>
        public class Hiding : Holder { public new int value => 2; }

        [Fact]
        public void GameMemberAccessorPrefersFieldsFillsDefaultsAndLogsFailures()
        {
            var holder = new Holder();
            GameMemberAccessor.Call(holder, "Add", 2);
            GameMemberAccessor.Get(holder, "missing");
            GameMemberAccessor.Get(holder, "missing");
            GameMemberAccessor.Call(holder, "Fail");
            string log = Log.ToString();
            // Splitting around "Holder.missing" gives two pieces only if the failed lookup was
            // logged once across both reads; a sum of 7 means the omitted `b` took its default of
            // 5.
            Assert.Equal((1, 7, 2, true), (GameMemberAccessor.Get(new Hiding(), "value"), holder.sum, log.Split("Holder.missing").Length, log.Contains("Holder.Fail() threw: boom")));
        }

        /// <summary>
        /// Assigns the round's player list as well as returning it; player i stands at x = i, and
        /// only "dead" is dead and only "idle" is uncontrolled.
        /// </summary>
        private static PlayerControllerB[] Players(params string[] kinds) =>
            Round.allPlayerScripts = kinds.Select((kind, i) =>
            {
                var player = new GameObject(kind).AddComponent<PlayerControllerB>();
                (player.transform.position, player.isInsideFactory, player.isPlayerDead, player.isPlayerControlled) = (new Vector3(i, 0f, 0f), kind == "inside", kind == "dead", kind != "idle");
                return player;
            }).ToArray();

        private static SwapRemoteItem Hold(PlayerControllerB holder, Item item)
        {
            // Uses the prefab's own component rather than a copy, so every call with the same item
            // drives the same remote.
            var remote = item.spawnPrefab.GetComponent<SwapRemoteItem>();
            remote.NetworkObject.Spawn();
            remote.playerHeldBy = holder;
            return remote;
        }

        private static void Press(SwapRemoteItem remote)
        {
            remote.ItemActivate(true);
            Run(remote, 1.1f);
        }

        private static void Run(SwapRemoteItem remote, float seconds)
        {
            // Steps 1/60 s at a time until the target time is reached, calling `Update` once per
            // step.
            for (float end = Time.time + seconds; Time.time < end; Time.time += 1f / 60f) remote.Update();
        }

        private static Item VanillaItem(string name, Material material)
        {
            // A plain cube serves as the prefab; the material may be null, as it is for the
            // walkie.
            var item = ScriptableObject.CreateInstance<Item>();
            (item.itemName, item.spawnPrefab) = (name, GameObject.CreatePrimitive(PrimitiveType.Cube));
            item.spawnPrefab.GetComponent<MeshRenderer>().sharedMaterial = material;
            return item;
        }

        /// <summary>
        /// Sampled at 1000 Hz, so a clip holds seconds × 1000 samples, for example 5000 for the 5 s
        /// loop.
        /// </summary>
        private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
    }
}
