/*
 * Holds world tuning values in a ScriptableObject asset: layer masks for player, enemies and
 * ground, a gravity force, and speed and friction multipliers for four surface types. Values are
 * set on the asset in the Inspector through private serialized fields and read through get-only
 * properties, so code holding the asset cannot assign them through this class.
 */
using UnityEngine;

namespace CALBERIA
{
    /// <summary>
    /// Adds a World/World Settings entry to the Create menu; each created asset holds its own set
    /// of values.
    /// </summary>
    [CreateAssetMenu(fileName = "New World Settings", menuName = "World/World Settings")]
    public class WorldSettings : ScriptableObject
    {
        [Header("Layer Masks")]
        [SerializeField] private LayerMask _playerLayer;
        [SerializeField] private LayerMask _enemyLayer;
        [SerializeField] private LayerMask _groundLayer;

        [Header("Properties")]
        [SerializeField] private float _gravityForce;

        /// <summary>
        /// Float fields default to 0 until set on the asset.
        /// </summary>
        [Header("Surface Interactions : Speed Multipliers")]
        [SerializeField] private float _BARREN_SPEED_MULTIPLIER;
        [SerializeField] private float _GRASS_SPEED_MULTIPLIER;
        [SerializeField] private float _SAND_SPEED_MULTIPLIER;
        [SerializeField] private float _SNOW_SPEED_MULTIPLIER;

        [Header("Surface Interactions : Friction Multipliers")]
        [SerializeField] private float _BARREN_FRICTION_MULTIPLIER;
        [SerializeField] private float _GRASS_FRICTION_MULTIPLIER;
        [SerializeField] private float _SAND_FRICTION_MULTIPLIER;
        [SerializeField] private float _SNOW_FRICTION_MULTIPLIER;

        #region Interface

            #region Layers

                public LayerMask PLAYER_LAYER { get => _playerLayer; }
                public LayerMask ENEMY_LAYER { get => _enemyLayer; }
                public LayerMask GROUND_LAYER { get => _groundLayer; }

            #endregion

            #region Properties

                public float gravityForce { get => _gravityForce; }
                /// <summary>
                /// Readonly, so Unity does not serialize it and every asset shares Vector3.down;
                /// only gravityForce is set per asset.
                /// </summary>
                public readonly Vector3 gravityVector = Vector3.down;

                public float BARREN_SPEED_MULTIPLIER { get => _BARREN_SPEED_MULTIPLIER; }
                public float GRASS_SPEED_MULTIPLIER { get => _GRASS_SPEED_MULTIPLIER; }
                public float SAND_SPEED_MULTIPLIER { get => _SAND_SPEED_MULTIPLIER; }
                public float SNOW_SPEED_MULTIPLIER { get => _SNOW_SPEED_MULTIPLIER; }

                public float BARREN_FRICTION_MULTIPLIER { get => _BARREN_FRICTION_MULTIPLIER; }
                public float GRASS_FRICTION_MULTIPLIER { get => _GRASS_FRICTION_MULTIPLIER; }
                public float SAND_FRICTION_MULTIPLIER { get => _SAND_FRICTION_MULTIPLIER; }   
                public float SNOW_FRICTION_MULTIPLIER { get => _SNOW_FRICTION_MULTIPLIER; }

            #endregion

        #endregion
    }
}
