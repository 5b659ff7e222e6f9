/*
 * Walkman item that holds at most one cassette index, plays the matching clip from the static song
 * list and emits repeated noise while playing. Insert and eject run locally first and are then
 * relayed through a ServerRpc to a ClientRpc on every client, where the insertedCassette check
 * turns repeats into no-ops. The owner also writes the audioIndex NetworkVariable, whose change
 * handler picks the song and plays insert or stop sounds. ItemActivate toggles playback through
 * StartMusic, and Update counts down the clip length and emits a noise pulse about once a second.
 */
using GameNetcodeStuff;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LootableMusicTapes
{
    public class CassettePlayer : GrabbableObject
    {
        // Audio
        private AudioSource audioSource;
        public AudioClip song;
        public AudioClip insert;
        public AudioClip eject;
        public AudioClip stop;
        public AudioClip play;
        public AudioClip close;
        public static event System.Action<string> CassetteEvent;
        /// <summary>
        /// -1 means no cassette; everyone can read it, but only the owner writes it, in
        /// InsertCassette and EjectCassette.
        /// </summary>
        public NetworkVariable<int> audioIndex = new NetworkVariable<int>(-1, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
        /// <summary>
        /// Local copy of the index, set directly by insert and eject as well as by the change
        /// handler.
        /// </summary>
        public int _audioIndex = -1;

        // State
        public bool insertedCassette;

        // System
        private RoundManager roundManager;
        private StartOfRound playersManager;
        public bool isPlayingMusic = false;
        /// <summary>
        /// Counts the one-second noise pulses of the current play; it is passed to PlayAudibleNoise
        /// and reset to 0 when music is stopped.
        /// </summary>
        private int timesPlayedWithoutTurningOff = 0;
        private float noiseInterval = 0f;
        private float songTimeLeft = 0f;
        /// <summary>
        /// With no cassette inserted, flips on each activation so the empty walkman alternates play
        /// and stop click sounds.
        /// </summary>
        private bool isPlayPressed = false;

        // List containg all songs, both vanilla and modded. Accessible with static function AddNewSong() in LootableMusicTapesBase class.
        public static List<AudioClip> cassetteSongs;

        public override void OnNetworkSpawn()
        {
            // Initialize audio index when the object is spawned
            _audioIndex = -1; // No music playing initially
            // Subscribed here and removed in OnNetworkDespawn, so the handler does not outlive the
            // network object.
            audioIndex.OnValueChanged += OnAudioIndexChanged;
            base.OnNetworkSpawn();
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            audioIndex.OnValueChanged -= OnAudioIndexChanged;
        }

        private void OnAudioIndexChanged(int previous, int current)
        {
            // Immediately update the local _audioIndex
            _audioIndex = current;

            // Set song and play insert sound if server thinks we have a cassette in
            if (_audioIndex != -1)
            {
                // _audioIndex has already been updated, but an out-of-range index leaves song
                // unchanged and plays no sound.
                if (!IsValidSongIndex(_audioIndex))
                {
                    return;
                }
                song = cassetteSongs[_audioIndex];
                audioSource.PlayOneShot(insert);
            }
            else
            {
                song = null;
                audioSource.Stop();
                audioSource.PlayOneShot(stop);
            }
        }
        public override void Start()
        {
            base.Start();
            insertedCassette = false;

            // Audio source
            audioSource = GetComponent<AudioSource>();

            // Grabbing
            grabbable = true;
            grabbableToEnemies = true;
            mainObjectRenderer = GetComponent<MeshRenderer>();

            useCooldown = 0.5f;
            itemProperties.requiresBattery = false;
            // Looked up once here; Update needs roundManager for the noise pulses.
            playersManager = Object.FindObjectOfType<StartOfRound>();
            roundManager = Object.FindObjectOfType<RoundManager>();

            // Tooltip
            customGrabTooltip = "Grab Walkman : [E]";
        }
        private static bool IsValidSongIndex(int index)
        {
            // With 23 songs registered, indices 0 to 22 pass while 23 or -1 fail; a null list
            // rejects every index.
            return cassetteSongs != null && index >= 0 && index < cassetteSongs.Count;
        }

        private void InsertCassette(int songIndex)
        {
            if (insertedCassette) return;
            // -1 is let through and marks the walkman as holding a cassette with no song; calls
            // made while a cassette is already in are ignored.
            if (songIndex != -1 && !IsValidSongIndex(songIndex)) return;

            insertedCassette = true;

            // Set song if a cassette index was given
            _audioIndex = songIndex;
            if (songIndex != -1)
            {
                song = cassetteSongs[_audioIndex];
            }

            // Update NetworkVariable on the owner
            if (IsOwner)
            {
                audioIndex.Value = songIndex;
            }
        }

        public void InsertCassetteSyncWithServer(int songIndex)
        {
            // The caller applies the insert locally first; when the ClientRpc echoes back to this
            // client, InsertCassette returns early because insertedCassette is already true.
            if (!insertedCassette)
            {
                InsertCassette(songIndex);
                InsertCassetteServerRpc(songIndex);
            }
        }

        /// <summary>
        /// With RequireOwnership off, a client that does not own the walkman, such as the cassette
        /// holder, can send the request.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void InsertCassetteServerRpc(int songIndex)
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
            {
                return;
            }
            // The index is checked again on the server before it is relayed to all clients.
            if (songIndex != -1 && !IsValidSongIndex(songIndex))
            {
                return;
            }
            // Send to client to run the same method on their side
            InsertCassetteClientRpc(songIndex);
        }

        [ClientRpc]
        public void InsertCassetteClientRpc(int songIndex)
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
            {
                return;
            }
            InsertCassette(songIndex);
        }

        private void EjectCassette()
        {
            if (!insertedCassette) return;

            // Music is stopped while insertedCassette is still true, so StartMusic takes its
            // playing branch and halts the song; clearing the flag first would only play an
            // empty-walkman click.
            StartMusic(false, false);
            insertedCassette = false;

            _audioIndex = -1;

            // Update NetworkVariable on the owner
            if (IsOwner)
            {
                audioIndex.Value = -1;
            }

            song = null;
        }

        public void EjectCassetteSyncWithServer()
        {
            // Same local-then-RPC order as insert; the echoed ClientRpc does nothing here because
            // the flag is already cleared.
            if (insertedCassette)
            {
                EjectCassette();
                EjectCassetteServerRpc();
            }
        }

        [ServerRpc(RequireOwnership = false)]
        public void EjectCassetteServerRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
            {
                return;
            }
            // Tell clients to eject the cassette
            EjectCassetteClientRpc();
        }

        [ClientRpc]
        public void EjectCassetteClientRpc()
        {
            if (NetworkManager == null || !NetworkManager.IsListening)
            {
                return;
            }
            EjectCassette();
        }
        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            base.ItemActivate(used, buttonDown);
            if (!isPlayingMusic) // Start playing once you press
            {
                StartMusic(true, false);
            }
            else
            {
                StartMusic(false, false);
            }
        }

        public void StartMusic(bool startMusic, bool pitchDown = false)
        {
            // No song
            if (!insertedCassette)
            {
                // Empty walkman: only a click sound alternates, and isPlayingMusic is left
                // unchanged.
                if (isPlayPressed)
                {
                    audioSource.PlayOneShot(play);
                    isPlayPressed = false;
                }
                else
                {
                    audioSource.PlayOneShot(stop);
                    isPlayPressed = true;
                }
                return;
            }

            // Song
            if (startMusic && !isPlayingMusic)
            {
                // The song is played as a one-shot, so audioSource.Stop() is what cuts it off;
                // songTimeLeft starts the countdown that Update uses.
                audioSource.PlayOneShot(play);
                audioSource.PlayOneShot(song);
                songTimeLeft = song.length;
            }
            else if (isPlayingMusic)
            {
                audioSource.Stop();
                audioSource.PlayOneShot(stop);
                timesPlayedWithoutTurningOff = 0;
            }

            isBeingUsed = startMusic;
            isPlayingMusic = startMusic;
        }
        public override void Update()
        {
            base.Update();
            if (isPlayingMusic)
            {
                // Stop once the song has played to its end
                songTimeLeft -= Time.deltaTime;
                // For a 180-second clip, the song stops on the first frame at which the summed
                // frame times reach 180 seconds.
                if (songTimeLeft <= 0f)
                {
                    StartMusic(false, false);
                    return;
                }

                // noiseInterval starts at 0, so the first noise fires on the first playing frame
                // and then about once per second, with the pulse count rising 1, 2, 3 and so on.
                if (noiseInterval <= 0f)
                {
                    noiseInterval = 1f;
                    timesPlayedWithoutTurningOff++;

                    // Attract entities when you leave the walkman on. Quite loud to allow attention from all levels.
                    roundManager.PlayAudibleNoise(transform.position, 16f, 0.9f, timesPlayedWithoutTurningOff, false, 5);
                }
                else
                {
                    noiseInterval -= Time.deltaTime;
                }
            }
        }
    }
}
