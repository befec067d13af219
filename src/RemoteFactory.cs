/*
 * Builds the remote at load time: a network prefab holding primitive-shape parts, a trigger box, a
 * scan node, a 3D audio source, a generated icon, the Item asset and the SwapRemoteItem behaviour.
 * Materials can't be made at that point, so Part records each renderer with its colour in Parts.
 * ApplyVanillaAssets, called from the StartOfRound.Awake postfix, later copies a vanilla material
 * for every recorded part. It also borrows grab, drop and pocket sounds and picks beep and swap
 * clips by name. Create must therefore run before the first ApplyVanillaAssets call.
 */
using System.Collections.Generic;
using System.Linq;
using LethalLib.Modules;
using UnityEngine;

namespace SwapRemoteMod
{
    internal static class RemoteFactory
    {
        /// <summary>
        /// Filled by Part during Create and read by ApplyVanillaAssets; it is never cleared.
        /// </summary>
        private static readonly List<(Renderer r, Color c)> Parts = new List<(Renderer r, Color c)>();
        /// <summary>
        /// Set only at the end of the try block. An exception leaves it false, so the next
        /// StartOfRound.Awake tries again, but a missing source material still lets it become true.
        /// </summary>
        private static bool _assetsApplied;
        /// <summary>
        /// Both clips stay null when no loaded clip matches any of their keys.
        /// </summary>
        internal static AudioClip BeepClip;
        internal static AudioClip SwapClip;

        private static readonly Color Body = new Color(0.32f, 0.33f, 0.36f);
        private static readonly Color Dark = new Color(0.08f, 0.08f, 0.09f);
        private static readonly Color Red = new Color(0.85f, 0.06f, 0.05f);
        private static readonly Color Yellow = new Color(0.95f, 0.78f, 0.1f);

        public static Item Create()
        {
            // ---- Network prefab: the thing that actually spawns.
            GameObject prefab = NetworkPrefabs.CreateNetworkPrefab("SwapRemoteItem");
            // Part puts every child on the same layer, so the whole remote shares one layer.
            prefab.layer = 6;
            prefab.tag = "PhysicsProp";

            // ---- Visuals: a little remote control with a glowing red button
            MeshRenderer mainRenderer = Part(prefab, PrimitiveType.Cube, "Body", Vector3.zero, new Vector3(0.075f, 0.13f, 0.035f), Vector3.zero, Body);
            Part(prefab, PrimitiveType.Cube, "Stripe", new Vector3(0f, -0.045f, 0.018f), new Vector3(0.077f, 0.012f, 0.002f), Vector3.zero, Yellow);
            Part(prefab, PrimitiveType.Cylinder, "ButtonBase", new Vector3(0f, 0.02f, 0.019f), new Vector3(0.05f, 0.004f, 0.05f), new Vector3(90f, 0f, 0f), Dark);
            MeshRenderer button = Part(prefab, PrimitiveType.Cylinder, "Button", new Vector3(0f, 0.02f, 0.026f), new Vector3(0.038f, 0.007f, 0.038f), new Vector3(90f, 0f, 0f), Red);
            Part(prefab, PrimitiveType.Cube, "Antenna", new Vector3(0.025f, 0.11f, -0.005f), new Vector3(0.006f, 0.09f, 0.006f), Vector3.zero, Dark);
            MeshRenderer antennaTip = Part(prefab, PrimitiveType.Sphere, "AntennaTip", new Vector3(0.025f, 0.158f, -0.005f), new Vector3(0.014f, 0.014f, 0.014f), Vector3.zero, Red);

            // ---- Collider covering the whole remote
            var col = prefab.AddComponent<BoxCollider>();
            col.isTrigger = true;
            col.center = new Vector3(0f, 0.02f, 0f);
            col.size = new Vector3(0.1f, 0.22f, 0.08f);

            // ---- Scan node: hover over the remote to see its name and what it does.
            var node = new GameObject("ScanNode") { layer = 22 };
            node.transform.SetParent(prefab.transform, false);
            var scanCol = node.AddComponent<BoxCollider>();
            scanCol.isTrigger = true;
            scanCol.size = Vector3.one * 0.3f;
            var props = node.AddComponent<ScanNodeProperties>();
            props.headerText = "Body Swap Remote";
            props.subText = "Do not press. (Press it.)";
            props.nodeType = 0;
            // Scanning works from 1 to 13 units away and needs line of sight.
            props.minRange = 1;
            props.maxRange = 13;
            props.requiresLineOfSight = true;
            props.creatureScanID = -1;

            // ---- Sound
            var source = prefab.AddComponent<AudioSource>();
            source.playOnAwake = false;
            // A spatialBlend of 1 makes the sound fully 3D, and linear rolloff fades it to silence
            // at 20 units.
            source.spatialBlend = 1f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.maxDistance = 20f;

            // ---- The Item (shop entry).
            var item = ScriptableObject.CreateInstance<Item>();
            item.name = "SwapRemoteItem";
            item.itemName = "Body Swap Remote";
            // Uses the same config value that Plugin passes to RegisterShopItem.
            item.creditsWorth = Plugin.Price.Value;
            item.weight = 1.0190476f;
            item.isScrap = false;
            item.twoHanded = false;
            item.twoHandedAnimation = false;
            item.holdButtonUse = false;
            item.requiresBattery = false;
            item.itemIsTrigger = false;
            item.canBeGrabbedBeforeGameStart = true;
            item.isConductiveMetal = true;
            item.itemSpawnsOnGround = true;
            item.allowDroppingAheadOfPlayer = true;
            item.grabAnim = "";
            item.verticalOffset = 0.06f;
            item.restingRotation = new Vector3(90f, 0f, 0f);
            item.positionOffset = new Vector3(0f, 0.02f, 0f);
            item.rotationOffset = Vector3.zero;
            item.toolTips = new[] { "Swap with a random teammate : [LMB]" };
            // Empty collections are used instead of nulls.
            item.spawnPositionTypes = new List<ItemGroup>();
            item.meshVariants = new Mesh[0];
            item.materialVariants = new Material[0];
            item.highestSalePercentage = 80;
            item.itemIcon = MakeIcon();
            item.spawnPrefab = prefab;

            // ---- The behaviour script last, so Awake() sees all the wiring above.
            var behaviour = prefab.AddComponent<SwapRemoteItem>();
            behaviour.itemProperties = item;
            behaviour.grabbable = true;
            behaviour.grabbableToEnemies = true;
            behaviour.mainObjectRenderer = mainRenderer;
            behaviour.audioSource = source;
            // Only the two red parts, the button and the antenna tip, are listed here.
            behaviour.glowParts = new Renderer[] { button, antennaTip };

            // The prefab is reached through item.spawnPrefab; callers get only the Item.
            return item;
        }

        /// <summary>
        /// Makes one visual part: a primitive with its collider removed, parented with
        /// worldPositionStays false so pos, rot and size are local to the prefab. Its renderer is
        /// queued with its colour for ApplyVanillaAssets.
        /// </summary>
        private static MeshRenderer Part(GameObject parent, PrimitiveType type, string name, Vector3 pos, Vector3 size, Vector3 rot, Color color)
        {
            var go = GameObject.CreatePrimitive(type);
            // DestroyImmediate removes the collider at once rather than at the end of the frame,
            // so the prefab never carries it.
            Object.DestroyImmediate(go.GetComponent<Collider>()); // the root collider covers it all
            go.name = name;
            go.layer = 6;
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = pos;
            go.transform.localEulerAngles = rot;
            go.transform.localScale = size;
            var renderer = go.GetComponent<MeshRenderer>();
            Parts.Add((renderer, color)); // materials are set once vanilla assets are loaded
            return renderer;
        }

        /// <summary>
        /// Draws a 128×128 white silhouette on a transparent background: a body rectangle (x 40–88,
        /// y 14–96), a ring cut from it between radii 13 and 18 around (64, 62), an antenna strip
        /// (x 74–80, y 97–116) and a round tip of radius 6 at (77, 118).
        /// </summary>
        private static Sprite MakeIcon()
        {
            const int S = 128;
            var tex = new Texture2D(S, S, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear, wrapMode = TextureWrapMode.Clamp };
            var pix = new Color32[S * S];
            Vector2 c = new Vector2(S / 2f, 62f); // button ring on the remote body
            for (int y = 0; y < S; y++)
            {
                for (int x = 0; x < S; x++)
                {
                    // Tests are made at pixel centres. For pixel (64, 44) the centre is (64.5,
                    // 44.5), about 17.5 from (64, 62), so it falls in the ring and stays
                    // transparent.
                    var p = new Vector2(x + 0.5f, y + 0.5f);
                    bool body = x >= 40 && x <= 88 && y >= 14 && y <= 96;
                    float d = Vector2.Distance(p, c);
                    bool ring = d < 18f && d > 13f;
                    bool antenna = x >= 74 && x <= 80 && y > 96 && y <= 116;
                    bool tip = Vector2.Distance(p, new Vector2(77f, 118f)) < 6f;
                    bool on = (body && !ring) || antenna || tip;
                    // The array is row-major, and SetPixels32 starts at the bottom-left, so y = 0
                    // is the icon's bottom row.
                    pix[y * S + x] = on ? (Color32)Color.white : new Color32(255, 255, 255, 0);
                }
            }
            tex.SetPixels32(pix);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, S, S), new Vector2(0.5f, 0.5f), 100f);
        }

        // Give the mesh parts materials copied from a vanilla prop's material, with its textures
        // removed, then set our color.
        public static void ApplyVanillaAssets(StartOfRound sor)
        {
            // The postfix fires on every StartOfRound.Awake, so this returns once assets have been
            // applied or when the item list isn't available yet.
            if (_assetsApplied || sor == null || sor.allItemsList == null) return;
            try
            {
                List<Item> vanilla = sor.allItemsList.itemsList;
                Material source = null;
                foreach (Item it in vanilla)
                {
                    // The remote's own item is skipped because its parts have no usable material
                    // to copy.
                    if (it == null || it.spawnPrefab == null || it == Plugin.RemoteItem) continue;
                    var mr = it.spawnPrefab.GetComponentInChildren<MeshRenderer>(true);
                    // The first prefab in list order whose renderer material has a _BaseColor
                    // property wins.
                    if (mr != null && mr.sharedMaterial != null && mr.sharedMaterial.HasProperty("_BaseColor")) { source = mr.sharedMaterial; break; }
                }
                if (source != null)
                {
                    foreach (var (renderer, color) in Parts)
                    {
                        // new Material(source) creates a separate instance, so the vanilla prop's
                        // own material is left as it was.
                        var mat = new Material(source) { name = "Swap_" + renderer.name };
                        // Texture maps are cleared and the matching keywords disabled below, so
                        // the plain _BaseColor shows instead of the prop's textures.
                        foreach (string tex in new[] { "_BaseColorMap", "_NormalMap", "_MaskMap", "_EmissiveColorMap" })
                        {
                            if (mat.HasProperty(tex)) mat.SetTexture(tex, null);
                        }
                        mat.DisableKeyword("_NORMALMAP");
                        mat.DisableKeyword("_MASKMAP");
                        mat.SetColor("_BaseColor", color);
                        if (mat.HasProperty("_Metallic")) mat.SetFloat("_Metallic", 0.3f);
                        if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", 0.55f);
                        renderer.sharedMaterial = mat;
                    }
                }
                else
                {
                    Plugin.Log.LogWarning("Couldn't find a vanilla material to copy; the remote may look pink.");
                }

                // Grab/drop/pocket sounds from a vanilla small prop.
                Item soundSource = new[] { "Walkie-talkie", "Flashlight", "Pro-flashlight" }
                    .Select(n => vanilla.FirstOrDefault(i => i != null && i.itemName == n)).FirstOrDefault(i => i != null);
                if (soundSource != null)
                {
                    Plugin.RemoteItem.grabSFX = soundSource.grabSFX;
                    Plugin.RemoteItem.dropSFX = soundSource.dropSFX;
                    Plugin.RemoteItem.pocketSFX = soundSource.pocketSFX;
                }

                // Charge beep and swap sound: short clips found by name in the loaded game.
                AudioClip[] clips = Resources.FindObjectsOfTypeAll<AudioClip>();
                BeepClip = FindClip(clips, "beep", "Beep", "click");
                SwapClip = FindClip(clips, "Teleport", "teleport", "Beam", "zap", "Zap");

                Plugin.Log.LogInfo($"Remote sounds: beep={(BeepClip != null ? BeepClip.name : "none")}, swap={(SwapClip != null ? SwapClip.name : "none")}");
                _assetsApplied = true;
            }
            catch (System.Exception e)
            {
                // _assetsApplied stays false here, so the next call repeats the whole pass, and
                // parts that already got materials are given fresh copies.
                Plugin.Log.LogError("Failed to apply vanilla assets: " + e);
            }
        }

        /// <summary>
        /// Goes through the keys in order and returns the first clip whose name contains the key
        /// with exact case and which is shorter than 4 seconds. For example, with "BeepLoop" (5 s)
        /// and "ClickBeep" (1 s), "beep" matches neither and "Beep" returns "ClickBeep".
        /// </summary>
        private static AudioClip FindClip(AudioClip[] clips, params string[] keys)
        {
            foreach (string key in keys)
            {
                AudioClip clip = clips.FirstOrDefault(a => a != null && a.name.IndexOf(key, System.StringComparison.Ordinal) >= 0 && a.length < 4f);
                if (clip != null) return clip;
            }
            return null;
        }
    }
}
