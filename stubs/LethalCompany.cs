// Stand-in for Lethal Company's own classes, not the game: items and their players, the round with its
// props container, and the noise that draws monsters, which it writes to the console.
using Unity.Netcode;
using UnityEngine;

public class GrabbableObject : NetworkBehaviour
{
    public bool grabbable;
    public bool grabbableToEnemies;
    public bool isBeingUsed;
    public MeshRenderer mainObjectRenderer;
    public Item itemProperties;
    public string customGrabTooltip;
    public GameNetcodeStuff.PlayerControllerB playerHeldBy;
    public float useCooldown;
    public int scrapValue;

    /// <summary>
    /// These base methods have empty bodies, so only a subclass's overrides do anything; the game's
    /// own GrabbableObject does work of its own in Start and Update.
    /// </summary>
    public virtual void ItemActivate(bool used, bool buttonDown = true) { }
    public virtual void GrabItem() { }
    public virtual void PocketItem() { }
    public virtual void EquipItem() { }
    public virtual void Start() { }
    public virtual void Update() { }
}

public class Item : ScriptableObject
{
    public string itemName;
    public string[] toolTips;
    public GameObject spawnPrefab;
    public int creditsWorth, minValue, maxValue, highestSalePercentage, itemId;
    public bool requiresBattery, isScrap, isConductiveMetal;
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public Transform propsContainer;

    private void Awake() => Instance = this;
}

public class RoundManager : NetworkBehaviour
{
    // Monsters within range would hear it.
    public void PlayAudibleNoise(Vector3 noisePosition, float noiseRange, float noiseLoudness, int timesPlayedInSameSpot, bool noiseIsInsideClosedShip, int noiseID) =>
        Debug.Log($"Noise at {noisePosition}: range {noiseRange}, loudness {noiseLoudness}, times {timesPlayedInSameSpot}, id {noiseID}");
}

public class ScanNodeProperties : MonoBehaviour
{
    public int minRange, maxRange, nodeType, creatureScanID;
    public bool requiresLineOfSight;
    public string subText;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public Camera gameplayCamera;
        public GrabbableObject currentlyHeldObjectServer;

        public void DiscardHeldObject(bool placeObject, NetworkObject parentObjectTo)
        {
            currentlyHeldObjectServer.playerHeldBy = null;
            currentlyHeldObjectServer.transform.SetParent(parentObjectTo != null ? parentObjectTo.transform : StartOfRound.Instance.propsContainer, true);
            currentlyHeldObjectServer = null;
        }
    }
}
