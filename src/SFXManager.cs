/*
 * Plays one-shot sound effects on the attached AudioSource in response to static game events.
 * OnEnable subscribes a handler to each event, and OnDisable removes the same handlers, so effects
 * play only while the component is enabled. Landing and rolling sounds depend on the terrain type
 * TerrainNoiseGen reports at the given position. Kill sounds depend on an integer enemy type, and
 * Questra sounds are drawn at random from a list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


namespace CALBERIA {
    [RequireComponent(typeof(AudioSource))]
    public class SFXManager : MonoBehaviour {

        private AudioSource audioSource;

        [Header("Player Sounds")]
        public AudioClip playerAttackSound;
        public AudioClip playerRollingSound;
        public AudioClip playerDamageSound;

        [Header("Land Sounds")]
        public AudioClip landGrass;
        public AudioClip landBarren;
        public AudioClip landSand;
        public AudioClip landSnow;

        [Header("Kill Sounds")]
        public AudioClip enemyKillSound;
        public AudioClip bossKillSound;

        [Header("Questra Sounds")]
        public List<AudioClip> QuestraManifesting;

        /// <summary>
        /// Each AddListener here has a matching RemoveListener in OnDisable, and a new event needs
        /// both, or its handler stays registered after the component is disabled.
        /// </summary>
        private void OnEnable() {
            EnemyEntity.OnEnemyDeath.AddListener(PlayEnemyKillFX);
            Entity.playerAttacked.AddListener(PlayPlayerAttackFX);
            Entity.playerRolled.AddListener(PlayPlayerRolledFX);
            Entity.playerHit.AddListener(PlayPlayerHitFX);
            Entity.playerLand.AddListener(PlayPlayerLandFX);
            Questra.QuestraManifesting.AddListener(PlayQuestraManifestingFX);
        }

        private void OnDisable() {
            EnemyEntity.OnEnemyDeath.RemoveListener(PlayEnemyKillFX);
            Entity.playerAttacked.RemoveListener(PlayPlayerAttackFX);
            Entity.playerRolled.RemoveListener(PlayPlayerRolledFX);
            Entity.playerHit.RemoveListener(PlayPlayerHitFX);
            Entity.playerLand.RemoveListener(PlayPlayerLandFX);
            Questra.QuestraManifesting.RemoveListener(PlayQuestraManifestingFX);
        }

        /// <summary>
        /// Awake runs before this object's OnEnable, so audioSource is set before any subscribed
        /// handler can fire.
        /// </summary>
        private void Awake() {

            audioSource = GetComponent<AudioSource>();
        }

        // Start is called before the first frame update
        void Start() {

        }

        // Update is called once per frame
        void Update() {

        }

        /// <summary>
        /// Type 1 plays enemyKillSound and type 2 plays bossKillSound, while 0 and any other value
        /// play nothing.
        /// </summary>
        private void PlayEnemyKillFX(int enemyType) {

            if (enemyType == 0) {
                return;
            }
            else if (enemyType == 1) {
                audioSource.PlayOneShot(enemyKillSound);
            }
            else if (enemyType == 2) {
                audioSource.PlayOneShot(bossKillSound);
            }
        }

        private void PlayPlayerAttackFX() {
            audioSource.PlayOneShot(playerAttackSound);
        }

        /// <summary>
        /// Rolling reuses the landing clips, choosing by the terrain type at the given position,
        /// and a MapType with no case here plays nothing.
        /// </summary>
        private void PlayPlayerRolledFX(Vector3 position) {

            switch (TerrainNoiseGen.instance.GetMapType(position)) {

                case MapType.barren:

                    audioSource.PlayOneShot(landBarren);
                    break;

                case MapType.grassland:

                    audioSource.PlayOneShot(landGrass);
                    break;

                case MapType.sand:

                    audioSource.PlayOneShot(landSand);
                    break;

                case MapType.snow:

                    audioSource.PlayOneShot(landSnow);
                    break;

            }
        }

        private void PlayPlayerHitFX() {
            audioSource.PlayOneShot(playerDamageSound);
        }

        /// <summary>
        /// This handler uses the same terrain lookup as PlayPlayerRolledFX, so a change to the clip
        /// mapping has to be made in both switches.
        /// </summary>
        private void PlayPlayerLandFX(Vector3 position) {

            switch (TerrainNoiseGen.instance.GetMapType(position)) {

                case MapType.barren:

                    audioSource.PlayOneShot(landBarren);
                    break;

                case MapType.grassland:

                    audioSource.PlayOneShot(landGrass);
                    break;

                case MapType.sand:

                    audioSource.PlayOneShot(landSand);
                    break;

                case MapType.snow:

                    audioSource.PlayOneShot(landSnow);
                    break;

            }
        }

        /// <summary>
        /// The int overload of Random.Range excludes the maximum, so the index is 0..Count-1, and
        /// an empty list throws here.
        /// </summary>
        private void PlayQuestraManifestingFX() {
            audioSource.PlayOneShot(QuestraManifesting[Random.Range(0, QuestraManifesting.Count)]);
        }

    }
}
