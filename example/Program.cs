/*
 * Plays the host's part: loads the plug-in as BepInEx does, builds the round object with vanilla-like
 * items, clips and players, buys the remote, and presses it in the local player's hand twice.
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
        // StartHost sets NetworkManager.Singleton, IsServer and the messaging and spawn managers,
        // which later steps read: SwapNetwork.Register, NetworkObject.Spawn and both swap
        // handlers. So it has to run first.
        new NetworkManager().StartHost();
        // The loader finds the plug-in class in the mod's assembly and adds it to its own object.
        new GameObject("BepInEx_Manager").AddComponent(typeof(Plugin).Assembly.GetTypes().First(t => t.IsDefined(typeof(BepInPlugin), false)));

        var lit = new Material(Shader.Find("HDRP/Lit")) { name = "WalkieTalkieMat" };
        lit.SetColor("_BaseColor", Color.white);
        var walkie = VanillaItem("Walkie-talkie", lit);
        (walkie.grabSFX, walkie.dropSFX, walkie.pocketSFX) = (Clip("WalkieGrab", 0.3f), Clip("WalkieDrop", 0.4f), Clip("WalkiePocket", 0.3f));
        // No variable holds these clips; like every Object they stay in Object.All, where
        // Resources.FindObjectsOfTypeAll can reach them. Clip("BeepLoop", 6f) makes 264600 samples
        // at 44100 Hz, so its length is 6 s.
        Clip("BeepLoop", 6f);
        Clip("ButtonBeep", 0.4f);
        Clip("ShipTeleport", 2.5f);

        var roundObject = new GameObject("StartOfRound");
        // Kept inactive so adding StartOfRound does not run Awake before the items and players are
        // set. SetActive(true) below wakes it, and Awake sets StartOfRound.Instance.
        roundObject.SetActive(false);
        var round = roundObject.AddComponent<StartOfRound>();
        round.allItemsList = ScriptableObject.CreateInstance<AllItemsList>();
        round.allItemsList.itemsList.AddRange(new[] { VanillaItem("Shovel", new Material(Shader.Find("Unlit"))), walkie });
        // With AllowInsideOutside off, the outside host has no candidate: Teammate is inside and
        // DeadTeammate is dead, so the remote keeps its use. With it on, Teammate at index 1 is
        // the only target.
        round.allPlayerScripts = new[] { Player("Host", new Vector3(0f, 0f, -14f), false, false), Player("Teammate", new Vector3(102f, -200f, 40f), true, false), Player("DeadTeammate", new Vector3(5f, 0f, 3f), false, true) };
        round.localPlayerController = round.allPlayerScripts[0];
        roundObject.SetActive(true); // Awake
        round.Start();

        Items.ShopItem offer = Items.ShopItems.First(s => s.item == Plugin.RemoteItem);
        Console.WriteLine($"Bought {offer.item.itemName} for {offer.price} credits.");
        // Spawning puts the prefab in SpawnedObjects under a new id; without it both message
        // handlers drop the message.
        offer.item.spawnPrefab.GetComponent<NetworkObject>().Spawn();
        var remote = offer.item.spawnPrefab.GetComponent<SwapRemoteItem>();
        // The holder is index 0, so RequestSwap sends holder 0; left null, IndexOf would give -1
        // and the host would ignore the request.
        remote.playerHeldBy = round.localPlayerController;
        Console.WriteLine($"Materials: {string.Join(", ", remote.glowParts.Append(remote.mainObjectRenderer).Select(r => r.sharedMaterial?.name))}");
        Console.WriteLine($"Sounds: grab={offer.item.grabSFX?.name}, drop={offer.item.dropSFX?.name}, pocket={offer.item.pocketSFX?.name}, beep={RemoteFactory.BeepClip?.name}, swap={RemoteFactory.SwapClip?.name}");

        Show(round, "Before", remote);
        Press(remote);
        Show(round, "After", remote);
        // About 3 s after the first press; refused if the charge has not ended, the cooldown since
        // the swap still runs, or the uses are gone.
        Press(remote);
    }

    /// <summary>Left click on the held remote, then three seconds of frames at 60 per second.</summary>
    private static void Press(SwapRemoteItem remote)
    {
        remote.ItemActivate(true, true);
        // isPlaying is true only when a charge began and BeepClip was found, so a missing clip
        // also prints the refusal.
        Console.WriteLine($"Pressed at {Time.time:0.00}s: {(remote.audioSource.isPlaying ? "beeping" : "refused, no beep")}.");
        // 180 frames of 1/60 s move Time.time about 3 s; Update ends the charge once Time.time
        // reaches the press time plus ChargeTime.
        for (int frame = 0; frame < 180; frame++, Time.time += 1f / 60f) remote.Update();
    }

    private static void Show(StartOfRound round, string when, SwapRemoteItem remote)
    {
        foreach (PlayerControllerB p in round.allPlayerScripts)
            Console.WriteLine($"{when}: {p.name,-12} at {p.transform.position} inside={p.isInsideFactory} dead={p.isPlayerDead}");
        Console.WriteLine($"{when}: uses left {remote.UsesLeft}, used up {remote.itemUsedUp}");
    }

    private static Item VanillaItem(string name, Material material)
    {
        var item = ScriptableObject.CreateInstance<Item>();
        (item.itemName, item.spawnPrefab) = (name, GameObject.CreatePrimitive(PrimitiveType.Cube));
        item.spawnPrefab.GetComponent<MeshRenderer>().sharedMaterial = material;
        return item;
    }

    private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    private static PlayerControllerB Player(string name, Vector3 position, bool inside, bool dead)
    {
        var player = new GameObject(name).AddComponent<PlayerControllerB>();
        (player.transform.position, player.isInsideFactory, player.isPlayerDead, player.isPlayerControlled) = (position, inside, dead, true);
        return player;
    }
}
