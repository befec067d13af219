/*
 * Carries a swap between machines with two named messages: the holder's client asks the host, the
 * host alone picks the teammate and tells every client, itself included, who swaps with whom and how
 * many uses remain. Game members that can differ between game versions go through GameMemberAccessor.
 */
using System.Linq;
using GameNetcodeStuff;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace SwapRemoteMod
{
    internal static class SwapNetwork
    {
        private const string RequestMessage = Plugin.Guid + ".request";
        private const string SwapMessage = Plugin.Guid + ".swap";
        /// <summary>
        /// The messaging manager that already holds the handlers, so the call on every round start
        /// registers them only once per network session.
        /// </summary>
        private static CustomMessagingManager _registered;

        public static void Register()
        {
            CustomMessagingManager messaging = NetworkManager.Singleton?.CustomMessagingManager;
            if (messaging == null || messaging == _registered) return;
            messaging.RegisterNamedMessageHandler(RequestMessage, OnRequest);
            messaging.RegisterNamedMessageHandler(SwapMessage, OnSwap);
            _registered = messaging;
        }

        internal static void RequestSwap(SwapRemoteItem remote)
        {
            int holder = System.Array.IndexOf(StartOfRound.Instance.allPlayerScripts, remote.playerHeldBy);
            using (var writer = new FastBufferWriter(16, Allocator.Temp))
            {
                writer.WriteValueSafe(remote.NetworkObjectId);
                writer.WriteValueSafe(holder);
                NetworkManager.Singleton.CustomMessagingManager.SendNamedMessage(RequestMessage, NetworkManager.ServerClientId, writer);
            }
        }

        /// <summary>
        /// Host only. A teammate is eligible when controlled, alive and not the holder, and, unless
        /// the host allows swapping between inside and outside, on the holder's side of the doors.
        /// </summary>
        private static void OnRequest(ulong sender, FastBufferReader reader)
        {
            if (!NetworkManager.Singleton.IsServer) return;
            reader.ReadValueSafe(out ulong remoteId);
            reader.ReadValueSafe(out int holder);
            PlayerControllerB[] players = StartOfRound.Instance.allPlayerScripts;
            if (!NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(remoteId, out NetworkObject obj)) return;
            var remote = obj.GetComponent<SwapRemoteItem>();
            if (remote == null || holder < 0 || remote.UsesLeft <= 0) return;

            bool inside = Flag(players[holder], "isInsideFactory");
            int[] candidates = Enumerable.Range(0, players.Length)
                .Where(i => i != holder && players[i] != null && Flag(players[i], "isPlayerControlled") && !Flag(players[i], "isPlayerDead")
                            && (Plugin.AllowInsideOutside.Value || Flag(players[i], "isInsideFactory") == inside))
                .ToArray();
            if (candidates.Length == 0)
            {
                Plugin.Log.LogInfo("No teammate to swap with; the remote keeps its use.");
                return;
            }

            int target = candidates[Random.Range(0, candidates.Length)];
            using (var writer = new FastBufferWriter(24, Allocator.Temp))
            {
                writer.WriteValueSafe(remoteId);
                writer.WriteValueSafe(holder);
                writer.WriteValueSafe(target);
                writer.WriteValueSafe(remote.UsesLeft - 1);
                NetworkManager.Singleton.CustomMessagingManager.SendNamedMessageToAll(SwapMessage, writer);
            }
        }

        private static void OnSwap(ulong sender, FastBufferReader reader)
        {
            reader.ReadValueSafe(out ulong remoteId);
            reader.ReadValueSafe(out int holder);
            reader.ReadValueSafe(out int target);
            reader.ReadValueSafe(out int usesLeft);
            PlayerControllerB a = StartOfRound.Instance.allPlayerScripts[holder];
            PlayerControllerB b = StartOfRound.Instance.allPlayerScripts[target];
            Vector3 posA = a.transform.position, posB = b.transform.position;
            object insideA = GameMemberAccessor.Get(a, "isInsideFactory"), insideB = GameMemberAccessor.Get(b, "isInsideFactory");
            GameMemberAccessor.Call(a, "TeleportPlayer", posB);
            GameMemberAccessor.Call(b, "TeleportPlayer", posA);
            GameMemberAccessor.Set(a, "isInsideFactory", insideB);
            GameMemberAccessor.Set(b, "isInsideFactory", insideA);
            if (NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(remoteId, out NetworkObject obj))
            {
                var remote = obj.GetComponent<SwapRemoteItem>();
                if (remote != null) remote.OnSwapped(usesLeft);
            }
        }

        private static bool Flag(PlayerControllerB player, string name) => GameMemberAccessor.Get(player, name) is true;
    }
}
