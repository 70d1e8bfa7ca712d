/*
 * A static lookup of Animator state hashes for boss walk, roll and attack clips in eight
 * directions. They are computed once with StringToHash so play calls compare integers instead of
 * strings. The mutable statics beside them, such as the roll flag and clip durations, are shared
 * by every user of the class, not stored per enemy.
 */
using UnityEngine;

namespace CALBERIA
{
    public class EnemyAnimationHolder : MonoBehaviour
    {

        /// <summary>
        /// Each hash must match an Animator state name exactly, or playing it finds no state.
        /// </summary>
        public static readonly int Walk_Down = Animator.StringToHash("Boss_Walk_Down");
        public static readonly int Walk_Down_Left = Animator.StringToHash("Boss_Walk_Down_Left");
        public static readonly int Walk_Down_Right = Animator.StringToHash("Boss_Walk_Down_Right");
        public static readonly int Walk_Left = Animator.StringToHash("Boss_Walk_Left");
        public static readonly int Walk_Right = Animator.StringToHash("Boss_Walk_Right");

        public static readonly int Walk_Up = Animator.StringToHash("Boss_Walk_Up");
        public static readonly int Walk_Up_Right = Animator.StringToHash("Boss_Walk_Up_Right");
        public static readonly int Walk_Up_Left = Animator.StringToHash("Boss_Walk_Up_Left");
        /// <summary>
        /// No initializer, so it starts at 0 until something assigns it.
        /// </summary>
        public static float _walkAnimTime;


        /// <summary>
        /// Static, so one flag is shared by every enemy reading this class.
        /// </summary>
        public static bool _rollThisFrame = false;
        /// <summary>
        /// The value is 1/6 of a second.
        /// </summary>
        public static float _rollAnimDuration = .16666667f;
        public static readonly int Roll_Down = Animator.StringToHash("Boss_Roll_Down");
        public static readonly int Roll_Down_Left = Animator.StringToHash("Boss_Roll_Down_Left");
        public static readonly int Roll_Down_Right = Animator.StringToHash("Boss_Roll_Down_Right");
        public static readonly int Roll_Left = Animator.StringToHash("Boss_Roll_Left");
        public static readonly int Roll_Right = Animator.StringToHash("Boss_Roll_Right");

        public static readonly int Roll_Up = Animator.StringToHash("Boss_Roll_Up");
        public static readonly int Roll_Up_Right = Animator.StringToHash("Boss_Roll_Up_Right");
        public static readonly int Roll_Up_Left = Animator.StringToHash("Boss_Roll_Up_Left");


        /// <summary>
        /// The value is 5/24 of a second.
        /// </summary>
        public static float _attackAnimTime = .20833333f;
        /// <summary>
        /// The eight attack fields use only four distinct state names; straight directions reuse a
        /// diagonal clip, such as down using down-left.
        /// </summary>
        public static readonly int Attack_Down = Animator.StringToHash("Boss_Attack_Down_Left");
        public static readonly int Attack_Down_Left = Animator.StringToHash("Boss_Attack_Down_Left");
        public static readonly int Attack_Down_Right = Animator.StringToHash("Boss_Attack_Down_Right");
        public static readonly int Attack_Left = Animator.StringToHash("Boss_Attack_Up_Left");
        public static readonly int Attack_Right = Animator.StringToHash("Boss_Attack_Down_Right");

        public static readonly int Attack_Up = Animator.StringToHash("Boss_Attack_Up_Right");
        public static readonly int Attack_Up_Right = Animator.StringToHash("Boss_Attack_Up_Right");
        public static readonly int Attack_Up_Left = Animator.StringToHash("Boss_Attack_Up_Left");
    }
}
