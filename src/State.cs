namespace CALBERIA
{
    /// <summary>
    /// States shared by the player and the enemies. MoveRecorder packs the value into 6 bits.
    /// </summary>
    public enum State
    {
        Default,
        Idle,
        Moving,
        Jumping,
        InAir,
        Rolling,
        Attacking,
        Hurting,
        Wander,
        Dead
    }
}
