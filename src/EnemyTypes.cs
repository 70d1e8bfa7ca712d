namespace CALBERIA
{
    /// <summary>
    /// Passed to EnemyEntity.SetQuestEnemy: 0 is ignored, quest enemies are 1 and the boss is 2.
    /// </summary>
    public enum EnemyTypes
    {
        Boss = 2
    }
}
