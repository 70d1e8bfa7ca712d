/*
 * Holds animator state hashes for the player's run, roll, attack and weapon animations as static
 * fields. Animator.StringToHash computes each hash once, so callers do not hash strings every
 * frame. Static timing values and flags sit alongside the hashes, and other code reads and writes
 * them as shared state. Because everything is static, there is one set of these values for the
 * whole game, not one per player object.
 */
using UnityEngine;

namespace CALBERIA
{
    public class PlayerAnimationHolder
    {
        //Player
        //Run
        public static readonly int Run_Down = Animator.StringToHash("Run_Down");
        public static readonly int Run_Down_Left = Animator.StringToHash("Run_Down_Left");
        public static readonly int Run_Down_Right = Animator.StringToHash("Run_Down_Right");
        public static readonly int Run_Left = Animator.StringToHash("Run_Left");
        public static readonly int Run_Right = Animator.StringToHash("Run_Right");
        public static readonly int Run_Up = Animator.StringToHash("Run_Up");
        public static readonly int Run_Up_Right = Animator.StringToHash("Run_Up_Right");
        public static readonly int Run_Up_Left = Animator.StringToHash("Run_Up_Left");

        /// <summary>
        /// Shared running time, starting at zero; it belongs to the class, not to any one animator.
        /// </summary>
        public static float _runAnimTime = 0;

        //Roll
        public static bool _rollThisFrame = false;
        /// <summary>
        /// 10f / 60f is about 0.167 seconds.
        /// </summary>
        public static float _rollAnimDuration = 10f / 60f; 
        public static readonly int Roll_Down = Animator.StringToHash("Roll_Down");
        public static readonly int Roll_Down_Left = Animator.StringToHash("Roll_Down_Left");
        public static readonly int Roll_Down_Right = Animator.StringToHash("Roll_Down_Right");
        public static readonly int Roll_Left = Animator.StringToHash("Roll_Left");
        public static readonly int Roll_Right = Animator.StringToHash("Roll_Right");
        public static readonly int Roll_Up = Animator.StringToHash("Roll_Up");
        public static readonly int Roll_Up_Right = Animator.StringToHash("Roll_Up_Right");
        public static readonly int Roll_Up_Left = Animator.StringToHash("Roll_Up_Left");

        //Attack
        public static float _attackAnimTime = 25f / 120f; //time for the attack animation
        /// <summary>
        /// 25f / 120f is about 0.208 seconds. The straight directions hash diagonal state names:
        /// Down uses Down_Left, Left uses Up_Left, Right uses Down_Right and Up uses Up_Right, so
        /// only four distinct attack hashes exist.
        /// </summary>
        public static readonly int Attack_Down = Animator.StringToHash("Attack_Down_Left");
        public static readonly int Attack_Down_Left = Animator.StringToHash("Attack_Down_Left");
        public static readonly int Attack_Down_Right = Animator.StringToHash("Attack_Down_Right");
        public static readonly int Attack_Left = Animator.StringToHash("Attack_Up_Left");
        public static readonly int Attack_Right = Animator.StringToHash("Attack_Down_Right");
        public static readonly int Attack_Up = Animator.StringToHash("Attack_Up_Right");
        public static readonly int Attack_Up_Right = Animator.StringToHash("Attack_Up_Right");
        public static readonly int Attack_Up_Left = Animator.StringToHash("Attack_Up_Left");

        //Weapon
        public static bool canAnimateWeapon; //so it does not animate during rolling and attacking
        public static float _WeaponTime = 0;
        /// <summary>
        /// Same direction mapping as the attack hashes but without a prefix, so these must match
        /// states named Down_Left, Down_Right, Up_Left and Up_Right on whichever animator plays
        /// them.
        /// </summary>
        public static readonly int Weapon_Down = Animator.StringToHash("Down_Left");
        public static readonly int Weapon_Down_Left = Animator.StringToHash("Down_Left");
        public static readonly int Weapon_Down_Right = Animator.StringToHash("Down_Right");
        public static readonly int Weapon_Left = Animator.StringToHash("Up_Left");
        public static readonly int Weapon_Right = Animator.StringToHash("Down_Right");
        public static readonly int Weapon_Up = Animator.StringToHash("Up_Right");
        public static readonly int Weapon_Up_Right = Animator.StringToHash("Up_Right");
        public static readonly int Weapon_Up_Left = Animator.StringToHash("Up_Left");
    }
}
