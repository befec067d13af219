/*
 * Stand-in for the game's own types: only the fields and methods the mod sets, reads and calls,
 * with no game logic beyond moving a teleported player. Harmony patches StartOfRound's Awake and
 * Start, so both are kept from being inlined.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public AllItemsList allItemsList;
    public PlayerControllerB[] allPlayerScripts;
    public PlayerControllerB localPlayerController;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => Instance = this;

    /// <summary>Unity calls this before the first frame; here the program playing the engine does.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { }
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public class ItemGroup : ScriptableObject { }

public class Item : ScriptableObject
{
    public string itemName, grabAnim;
    public int creditsWorth, highestSalePercentage;
    public float weight, verticalOffset;
    public bool isScrap, twoHanded, twoHandedAnimation, holdButtonUse, requiresBattery, itemIsTrigger,
        canBeGrabbedBeforeGameStart, isConductiveMetal, itemSpawnsOnGround, allowDroppingAheadOfPlayer;
    public Vector3 restingRotation, positionOffset, rotationOffset;
    public string[] toolTips;
    public List<ItemGroup> spawnPositionTypes;
    public Mesh[] meshVariants;
    public Material[] materialVariants;
    public Sprite itemIcon;
    public GameObject spawnPrefab;
    public AudioClip grabSFX, dropSFX, pocketSFX;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText, subText;
    public int nodeType, minRange, maxRange, creatureScanID;
    public bool requiresLineOfSight;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool grabbable, grabbableToEnemies, itemUsedUp;
    public Renderer mainObjectRenderer;
    public PlayerControllerB playerHeldBy;

    /// <summary>The game calls this on the holder's machine when the item is used.</summary>
    public virtual void ItemActivate(bool used, bool buttonDown = true) { }
    public virtual void Update() { }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public bool isInsideFactory, isPlayerDead, isPlayerControlled;

        public void TeleportPlayer(Vector3 pos, bool withRotation = false, float rot = 0f) => transform.position = pos;
    }
}
