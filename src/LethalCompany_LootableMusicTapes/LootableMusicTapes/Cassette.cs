/*
 * Lets a held cassette be loaded into a walkman. On use, the owning holder casts a short ray from
 * the camera; if it hits a CassettePlayer that has no cassette, the song index goes through the
 * walkman's synced insert and the cassette is dropped with the walkman as its parent. Picking it
 * back up checks for that parent, runs the synced eject and moves the cassette under the props
 * container. Pocketing deactivates the object and equipping reactivates it.
 */
using GameNetcodeStuff;
using UnityEngine;
using Unity.Netcode;

namespace LootableMusicTapes
{
    public class Cassette : GrabbableObject
    {
        // Audio
        private AudioSource audioSource;
        public string cassetteName;
        /// <summary>
        /// Position of this cassette's clip in CassettePlayer.cassetteSongs, set when the item is
        /// registered; it is the only value handed to the walkman on insert.
        /// </summary>
        public int songIndex;

        public void Awake()
        {
            // Audio source
            audioSource = GetComponent<AudioSource>();

            // Grabbing
            grabbable = true;
            grabbableToEnemies = true;
            mainObjectRenderer = GetComponent<MeshRenderer>();

            // Tooltips
            itemProperties.toolTips = new string[] { "Insert into Walkman : [LMB]", "Inspect : [Z]" };
            // Reads itemName, which registration sets to "Cassette - " plus the scan node subtext.
            customGrabTooltip = "Grab " +  itemProperties.itemName + " : [E]";

            Debug.Log("Cassette " + cassetteName + " has spawned!");
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            if (playerHeldBy == null)
            {
                return;
            }
            // Only the owning client casts the ray and starts the insert.
            if (!IsOwner) { return; }

            // Tries to insert cassette into walkman first

            RaycastHit hit;
            Ray itemRay = new Ray(playerHeldBy.gameplayCamera.transform.position, playerHeldBy.gameplayCamera.transform.forward);
            Debug.Log("Casting ray");

            int layerMask = 832;
            // Insert cassette into walkman only if it's not already inserted.
            if (Physics.Raycast(itemRay, out hit, 5f, layerMask))
            {
                if (hit.collider.gameObject.layer != 8 && hit.collider.tag == "PhysicsProp")
                {
                    CassettePlayer cassettePlayer = hit.transform.GetComponent<CassettePlayer>();
                    Debug.Log(hit.ToString());
                    Debug.Log(hit.transform.name);
                    if (cassettePlayer != null)
                    {
                        if (!cassettePlayer.insertedCassette)
                        {
                            cassettePlayer.InsertCassetteSyncWithServer(songIndex);
                            // The walkman's NetworkObject is passed as the parent for the drop,
                            // which is what lets GrabItem later find the CassettePlayer on
                            // transform.parent.
                            playerHeldBy.DiscardHeldObject(true, cassettePlayer.GetComponent<NetworkObject>());
                        }
                    }
                }
            }
            base.ItemActivate(used, buttonDown);
        }
        public override void GrabItem()
        {
            base.GrabItem();

            // Remove song from walkman if resting inside one
            if (transform != null && transform.parent != null && transform.parent.GetComponent<CassettePlayer>() != null)
            {
                // The eject is synced to every client before the cassette moves back under the
                // props container, keeping its world position.
                transform.parent.GetComponent<CassettePlayer>().EjectCassetteSyncWithServer();
                transform.SetParent(StartOfRound.Instance.propsContainer, true);
            }
        }
        public override void PocketItem()
        {
            base.PocketItem();
            gameObject.SetActive(false);
        }

        public override void EquipItem()
        {
            base.EquipItem();
            gameObject.SetActive(true);
        }
    }
}
