/*
 * World-wide state that also runs in edit mode: a static instance, a debug overlay toggle, the
 * inUI flag and lookups of speed and friction multipliers for the terrain under a position. The
 * surface lookups ask TerrainNoiseGen for the map type of the cell and pick the matching
 * WorldSettings value, with fixed fallbacks for unknown types. OnGUI draws frame rate and frame
 * time while the overlay is on.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CALBERIA {
    [ExecuteInEditMode]
    public class WorldInfo : MonoBehaviour
    {
        public static WorldInfo instance;
        public WorldSettings worldSettings;

        // debug

        public static bool showGUI { get; private set;}

        /// <summary>
        /// Set from outside; PlayerStatManager pauses health and stamina changes while it is true.
        /// </summary>
        public static bool inUI;

        private void Awake() {
            instance = this;
        }

        /// <summary>
        /// Setting and clearing instance on enable and disable keeps it pointing at an active
        /// object, also in edit mode.
        /// </summary>
        private void OnEnable() {
            instance = this;
        }

        private void OnDisable() {
            instance = null;
        }

        private void Update() {
            if (Input.GetKeyDown(KeyCode.JoystickButton0)) {
                showGUI = !showGUI;
            }
        }

        public float GetSurfaceFactor(Vector3 position) {
            // The int casts truncate toward zero: (3.7, y, -2.2) maps to cell (3, -2), and both x
            // = 0.5 and x = -0.5 map to 0.
            Vector2Int final = new Vector2Int((int)position.x, (int)position.z);
            int type = TerrainNoiseGen.instance.GetMapType(final.x, final.y);

            switch (type) {
                case 0x0 : // barren
                    return worldSettings.BARREN_SPEED_MULTIPLIER;

                case 0x1 : // grass
                    return worldSettings.GRASS_SPEED_MULTIPLIER;

                case 0x2 : // sand
                    return worldSettings.SAND_SPEED_MULTIPLIER;

                case 0x3 : // snow
                    return worldSettings.SNOW_SPEED_MULTIPLIER;

                // Unknown map types leave speed unchanged with a factor of 1.
                default : // undefined
                    return 1;
            }
        }

        public float GetSurfaceFrictionFactor(Vector3 position) {
            Vector2Int final = new Vector2Int((int)position.x, (int)position.z);
            int type = TerrainNoiseGen.instance.GetMapType(final.x, final.y);

            switch (type) {
                case 0x0 : // barren
                    return worldSettings.BARREN_FRICTION_MULTIPLIER;

                case 0x1 : // grass
                    return worldSettings.GRASS_FRICTION_MULTIPLIER;

                case 0x2 : // sand
                    return worldSettings.SAND_FRICTION_MULTIPLIER;

                case 0x3 : // snow
                    return worldSettings.SNOW_FRICTION_MULTIPLIER;

                // Unknown map types get a fixed friction factor of 0.7.
                default : // undefined
                    return 0.7f;
            }
        }

        private void OnGUI()
           {
               if (showGUI == false)
               {
                   return;
               }

               // A new style is built on every OnGUI call, which can run several times per frame.
               GUIStyle style = new GUIStyle();
               style.fontSize = 50;
               style.normal.textColor = Color.white;
               style.fontStyle = FontStyle.Bold;

               // Frame rate comes from the last frame's delta: 0.016 s gives 62.50. Frame time is
               // in seconds to two decimals, so 0.016 shows as 0.02.
               UnityEngine.GUI.Label(new Rect(10, 0, 200, 400), "FPS : " + (1.0f / Time.deltaTime).ToString("F2") + "\nFrame Time : " + Time.deltaTime.ToString("F2"), style);
           }
    }
}
