/*
 * Keeps the attached AudioSource playing randomly chosen clips from bossTracks. Start plays the
 * first clip, and each time a clip finishes, Update clears the flag on one frame and starts a new
 * random clip on the next.
 */
using System.Collections.Generic;
using UnityEngine;


namespace CALBERIA {

    [RequireComponent(typeof(AudioSource))]
    public class MenuBGMManager : MonoBehaviour {

        private AudioSource audioSource;

        public List<AudioClip> bossTracks = new List<AudioClip>();

        bool bossMusic = false;

        private void Awake() {

            audioSource = GetComponent<AudioSource>();       
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so the index stays within
        /// 0..Count-1, and an empty bossTracks throws here.
        /// </summary>
        void Start() {
            // Init
            audioSource.clip = bossTracks[Random.Range(0, bossTracks.Count)];
            audioSource.Play();
            bossMusic = true;
        }

        void Update() {
            if (audioSource.isPlaying) {
                if (!bossMusic) {
                    audioSource.clip = bossTracks[Random.Range(0, bossTracks.Count)];
                    audioSource.Play();
                    bossMusic = true;
                }
            }
            else {
                if (!bossMusic) {
                    audioSource.clip = bossTracks[Random.Range(0, bossTracks.Count)];
                    audioSource.Play();
                    bossMusic = true;
                }
                else {
                    // A finished clip leaves bossMusic true, so this frame only clears it and the
                    // following frame picks the next track.
                    bossMusic = false;
                }
            }

        }
    }
}
