/*
 * Serializable quest record: goal text, the item wanted and how many, location, enemies, reward
 * and difficulty.
 */
namespace CALBERIA {
    [System.Serializable]
    public class QuestData
    {
        public string QuestAim;
        public string ItemName;
        public string ItemDescription;
        public int NumItems;
        public string Location;
        public string Enemies;

        // micro
        public int reward;
        public int difficultyValue;
    }
}
