/*
 * Small working replacement for LethalLib's modules (no registry serves it): it makes network
 * prefabs and keeps the store's list of items for sale, which the host reads when buying.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        /// <summary>The prefabs the network knows.</summary>
        public static readonly List<GameObject> Registered = new List<GameObject>();

        public static GameObject CreateNetworkPrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.AddComponent<NetworkObject>();
            Registered.Add(prefab);
            return prefab;
        }
    }

    public static class Items
    {
        public class ShopItem
        {
            public Item item;
            public int price;
        }

        public static readonly List<ShopItem> ShopItems = new List<ShopItem>();

        public static void RegisterShopItem(Item shopItem, int price) =>
            ShopItems.Add(new ShopItem { item = shopItem, price = price });
    }
}
