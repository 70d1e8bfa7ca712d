/*
 * Plays background music on the attached AudioSource, switching between a random ambient clip and
 * a random boss clip according to the boss manager's battleBegun flag. Awake caches the
 * AudioSource and takes BossManager.instance when no manager was set in the inspector. Start
 * begins with an ambient clip. Update polls every frame and uses bossMusic to remember which list
 * the current clip came from, so a track change happens once per state change rather than on every
 * frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CALBERIA {
    [RequireComponent(typeof(AudioSource))]
    public class BGMManager : MonoBehaviour
    {
        public BossManager bossManager;

        public List<AudioClip> ambientTracks = new List<AudioClip>();
        public List<AudioClip> bossTracks    = new List<AudioClip>();

        private AudioSource audioSource;

        // Control

        private bool bossMusic = false;

        // Methods

        private void Awake() {
            audioSource = GetComponent<AudioSource>();

            if (bossManager == null) {
                bossManager = BossManager.instance;
            }
        }

        private void Start() {
            // Random.Range with int arguments excludes the upper bound, so the index runs from 0
            // to Count - 1; with an empty ambientTracks list Range returns 0 and the indexing
            // throws.
            audioSource.clip = ambientTracks[Random.Range(0, ambientTracks.Count)];
            audioSource.Play();

            // control

            bossMusic = false;
        }

        private void Update() {
            if (bossManager.battleBegun) {
                if (audioSource.isPlaying) {
                    if (!bossMusic) {
                        audioSource.clip = bossTracks[Random.Range(0, bossTracks.Count)];
                        audioSource.Play();
                        bossMusic    = true;
                        return;
                    }
                }
                else {
                    // When a boss clip ends while bossMusic is set, the else below clears the
                    // flag; on the next frame this branch runs and picks another random boss clip,
                    // so boss tracks chain one after another with a one-frame gap.
                    if (!bossMusic) {
                        audioSource.clip = bossTracks[Random.Range(0, bossTracks.Count)];
                        audioSource.Play();
                        bossMusic    = true;
                        return;
                    } else {
                        bossMusic = false;
                        return;
                    }
                }
            }
            else {
                // Once the battle flag drops, a single switch back to a random ambient clip
                // happens here.
                if (bossMusic) {
                    audioSource.clip = ambientTracks[Random.Range(0, ambientTracks.Count)];
                    audioSource.Play();
                    bossMusic    = false;
                }
                // A finished ambient clip is replaced by a new random pick, so ambient music keeps
                // playing but may repeat the same clip.
                if (!audioSource.isPlaying) {
                    audioSource.clip = ambientTracks[Random.Range(0, ambientTracks.Count)];
                    audioSource.Play();
                }
            }
        }
    }
}
