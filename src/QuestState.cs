/*
 * Three quest states; NoQuest is 0, so it is the default.
 */
namespace CALBERIA
{
    public enum QuestState
    {
        NoQuest,
        Ongoing,
        Completed
    }
}
