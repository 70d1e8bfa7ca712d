using System;
using System.Collections.Generic;
using System.Linq;
using CALBERIA.Evaluation;
using OpenAI;
using UnityEngine;
using UnityEngine.Events;

namespace CALBERIA
{
    /// <summary>
    /// The companion: after the first respawn and after each boss she gives a quest, and she rewards
    /// each completed quest with a talisman. The inventory waits while she speaks.
    /// </summary>
    public class Questra : MonoBehaviour
    {
        public static Questra instance;

        public static bool interactingWithQuestra;

        public static UnityEvent QuestraManifesting = new UnityEvent();

        private readonly string API_KEY_QUESTRA = "YOUR_OPENAI_API_KEY";

        private void OnEnable()
        {
            QuestManager.OnQuestCompleted.AddListener(RewardQuest);
        }
        private void OnDisable()
        {
            QuestManager.OnQuestCompleted.RemoveListener(RewardQuest);
        }

        private void Awake()
        {
            instance = this;
        }

        public void PlayerRespawnedFirstTime()
        {
            GiveQuest();
        }

        public void BossDefeated()
        {
            GiveQuest();
        }

        /// <summary>
        /// Asks for quests, converts one quest line into QuestData and starts it. A failed request
        /// or an unreadable reply leaves no quest.
        /// </summary>
        private async void GiveQuest()
        {
            QuestraManifesting?.Invoke();
            interactingWithQuestra = true;
            try
            {
                var questra = new OpenAIApi(API_KEY_QUESTRA);
                var questsCompletion = await questra.CreateChatCompletion(Request(QuestCoherenceEvaluation.QuestGenerationPrompt));

                // Lines under 5 characters are skipped, as the evaluation does.
                List<string> quests = questsCompletion.Choices[0].Message.Content.Split('\n').Where(x => x.Length >= 5).ToList();
                string quest = quests[UnityEngine.Random.Range(0, quests.Count)];

                var dataCompletion = await questra.CreateChatCompletion(Request(QuestCoherenceEvaluation.QuestToDataConversionPrompt_1 + quest + QuestCoherenceEvaluation.QuestToDataConversionPrompt_2));
                QuestData data = JsonUtility.FromJson<QuestData>(dataCompletion.Choices[0].Message.Content);

                QuestManager.StartQuest(data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            interactingWithQuestra = false;
        }

        /// <summary>
        /// A talisman at the quest's difficulty, or 2 when it has none, then the quest is reset so
        /// the next quest or boss can follow.
        /// </summary>
        private async void RewardQuest()
        {
            int difficulty = QuestManager.currentQuestData.difficultyValue > 0 ? QuestManager.currentQuestData.difficultyValue : 2;
            try
            {
                var questra = new OpenAIApi(API_KEY_QUESTRA);
                var completion = await questra.CreateChatCompletion(Request(QuestCoherenceEvaluation.TalismanGenerationPrompt + "The difficulty requested is " + difficulty.ToString()));
                TalismanData talisman = JsonUtility.FromJson<TalismanData>(completion.Choices[0].Message.Content);

                TalismanColor color = new TalismanColor();
                color.mainColor = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                color.bgColor = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
                InventoryManager.instance.AddTalisman(talisman.name, "Reward for " + QuestManager.currentQuestData.QuestAim, talisman, color);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            QuestManager.instance.ResetQuest(2);
        }

        private CreateChatCompletionRequest Request(string prompt)
        {
            return new CreateChatCompletionRequest
            {
                Model = "gpt-4o-mini",
                Messages = new List<ChatMessage>
                {
                    new ChatMessage
                    {
                        Role = "system",
                        Content = prompt
                    }
                }
            };
        }
    }
}
