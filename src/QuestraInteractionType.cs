/*
 * Serializable flags for the kind of an interaction, with a value and an optional requested
 * difficulty.
 */
namespace CALBERIA {
    [System.Serializable]
    public class QuestraInteractionType
    {
        public bool quest;
        public bool interaction;
        public int interactionValue;
        public bool pleasantry;
        public bool other;

        public bool difficultyRequested;
        public int difficultyValue;
    }
}
