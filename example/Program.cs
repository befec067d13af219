/*
 * Plays the host's part for the plug-in: makes this process the network host, loads the plug-in as
 * BepInEx does, builds the round object with a few vanilla-like items, clips and players, buys the
 * remote from the store record, puts it in the local player's hand and presses it, advancing time
 * frame by frame until the swap; then presses it again.
 */
using System;
using System.Linq;
using BepInEx;
using GameNetcodeStuff;
using LethalLib.Modules;
using SwapRemoteMod;
using Unity.Netcode;
using UnityEngine;

internal static class Program
{
    private static void Main()
    {
        new NetworkManager().StartHost();

        // The loader finds the plug-in class in the mod's assembly and adds it to its own object.
        Type pluginType = typeof(Plugin).Assembly.GetTypes()
            .First(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.IsDefined(typeof(BepInPlugin), false));
        new GameObject("BepInEx_Manager").AddComponent(pluginType);

        var lit = new Material(Shader.Find("HDRP/Lit")) { name = "WalkieTalkieMat" };
        lit.SetColor("_BaseColor", Color.white);
        lit.SetTexture("_BaseColorMap", new Texture2D(4, 4, TextureFormat.RGBA32, false));
        var walkie = VanillaItem("Walkie-talkie", lit);
        walkie.grabSFX = Clip("WalkieGrab", 0.3f);
        walkie.dropSFX = Clip("WalkieDrop", 0.4f);
        walkie.pocketSFX = Clip("WalkiePocket", 0.3f);
        Clip("BeepLoop", 6f);
        Clip("ButtonBeep", 0.4f);
        Clip("ShipTeleport", 2.5f);

        var roundObject = new GameObject("StartOfRound");
        roundObject.SetActive(false);
        var round = roundObject.AddComponent<StartOfRound>();
        round.allItemsList = ScriptableObject.CreateInstance<AllItemsList>();
        round.allItemsList.itemsList.AddRange(new[] { VanillaItem("Shovel", new Material(Shader.Find("Unlit"))), walkie });
        PlayerControllerB local = Player("Host", new Vector3(0f, 0f, -14f), false, false);
        PlayerControllerB teammate = Player("Teammate", new Vector3(102f, -200f, 40f), true, false);
        PlayerControllerB dead = Player("DeadTeammate", new Vector3(5f, 0f, 3f), false, true);
        round.allPlayerScripts = new[] { local, teammate, dead };
        round.localPlayerController = local;
        roundObject.SetActive(true); // Awake
        round.Start();

        int credits = 500;
        Items.ShopItem offer = Items.ShopItems.First(s => s.item == Plugin.RemoteItem);
        credits -= offer.price;
        Console.WriteLine($"Bought {offer.item.itemName} for {offer.price} credits ({credits} left).");
        offer.item.spawnPrefab.GetComponent<NetworkObject>().Spawn();
        var remote = offer.item.spawnPrefab.GetComponent<SwapRemoteItem>();
        remote.playerHeldBy = local;
        Console.WriteLine($"Materials: {string.Join(", ", remote.glowParts.Append(remote.mainObjectRenderer).Select(r => r.sharedMaterial?.name ?? "none"))}");
        Console.WriteLine($"Sounds: grab={offer.item.grabSFX?.name}, drop={offer.item.dropSFX?.name}, pocket={offer.item.pocketSFX?.name}, beep={RemoteFactory.BeepClip?.name}, swap={RemoteFactory.SwapClip?.name}");

        Show(round, "Before", remote);
        Press(remote);
        Show(round, "After", remote);
        Press(remote);
    }

    /// <summary>Left click on the held remote, then three seconds of frames at 60 per second.</summary>
    private static void Press(SwapRemoteItem remote)
    {
        remote.ItemActivate(true, true);
        Console.WriteLine($"Pressed at {Time.time:0.00}s: {(remote.audioSource.isPlaying ? "beeping" : "refused, no beep")}.");
        for (int frame = 0; frame < 180; frame++)
        {
            Time.time += 1f / 60f;
            remote.Update();
        }
    }

    private static void Show(StartOfRound round, string when, SwapRemoteItem remote)
    {
        foreach (PlayerControllerB p in round.allPlayerScripts)
            Console.WriteLine($"{when}: {p.name,-12} at {p.transform.position} inside={p.isInsideFactory} dead={p.isPlayerDead}");
        Console.WriteLine($"{when}: uses left {remote.UsesLeft}, used up {remote.itemUsedUp}");
    }

    private static Item VanillaItem(string name, Material material)
    {
        var prefab = GameObject.CreatePrimitive(PrimitiveType.Cube);
        prefab.GetComponent<MeshRenderer>().sharedMaterial = material;
        var item = ScriptableObject.CreateInstance<Item>();
        item.itemName = name;
        item.spawnPrefab = prefab;
        return item;
    }

    private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    private static PlayerControllerB Player(string name, Vector3 position, bool inside, bool dead)
    {
        var player = new GameObject(name).AddComponent<PlayerControllerB>();
        player.transform.position = position;
        player.isInsideFactory = inside;
        player.isPlayerDead = dead;
        player.isPlayerControlled = true;
        return player;
    }
}
