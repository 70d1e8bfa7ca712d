/*
 * Runs timed batches of OpenAI chat requests from a Unity scene, either generating quests and
 * converting each line to JSON, or classifying a transcribed voice message and generating a
 * talisman at the requested difficulty. Generate or GenerateDifficulty arms a batch by clearing
 * inProgress and setting N. Update then starts one run at a time, at least five seconds after the
 * previous run finished, and the num field picks the path. Each run holds inProgress while it
 * awaits replies and, when done, clears it and resets time to -1, which lets the next run start.
 * Holding Space records audio that Transcribe turns into inputString.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Samples.Whisper;
using OpenAI;
using Newtonsoft.Json;

namespace CALBERIA.Evaluation
{
    /// <summary>
    /// MonoBehaviour that needs an AudioSource on the same GameObject, fetched in Start, to hold
    /// the recorded clip.
    /// </summary>
    public class QuestCoherenceEvaluation : MonoBehaviour
    {
        #region Variables

        public int generationCycles = 100;

        /// <summary>
        /// System prompt for the quest path; GenerateQuests splits its reply on newlines, so each
        /// quest is expected on its own line.
        /// </summary>
        public const string QuestGenerationPrompt = "As \"Questra,\" an NPC companion in the game, generate 4 unique one-sentence quests for the player. Each quest must involve either retrieving an item from enemies or collecting a set number of items. Vary the aims, items, enemies, number of items, and location to maintain variety. The location must be randomly selected from one of the following: snowlands or grasslands or deserts or barren rocky wastelands, and the item names should relate to the chosen location. Include the challenge and end by asking the player if they are ready to take on the task, all within a maximum of 50 words. Randomize locations. Have an even distribution of quests in all 4 locations";
        /// <summary>
        /// Opening half of the per-quest conversion prompt; GenerateQuests places one quest line
        /// between this and QuestToDataConversionPrompt_2, so its text ends where that sentence is
        /// inserted.
        /// </summary>
        public const string QuestToDataConversionPrompt_1 = "You are tasked with transforming a quest line sentence into a structured JSON format with specific fields. Follow these instructions to parse the sentence, extract key details, and generate a JSON object:\r\n\r\nIdentify the fields: Extract information from the quest line and assign values to each of the following JSON fields:\r\n\"QuestAim\": Describe the main objective of the quest.\r\n\"ItemName\": Choose an appropriate name for an item relevant to the quest.\r\n\"ItemDescription\": Write a short description of the item based on its name and role in the quest.\r\n\"NumItems\": Identify or estimate the number of items mentioned or implied in the quest (as an integer).\r\n\"Location\": Choose one of the following settings that best fits the quest: \"snowlands\", \"grasslands\", \"deserts\", or \"barren rocky wastelands\".\r\n\"Enemies\": Describe the enemies encountered in the quest.\r\n\"reward\": Generate a random integer between 0 and 2 to represent the reward.\r\nFormat the output: Return only a structured JSON object with the fields populated in the specified order. Example format:\r\njson\r\nCopy code\r\n{\r\n  \"QuestAim\": \"<Brief description of the quest goal>\",\r\n  \"ItemName\": \"<Name of the item(s) to retrieve or interact with>\",\r\n  \"ItemDescription\": \"<Detailed description of the item(s)>\",\r\n  \"NumItems\": <Number of items involved in the quest>,\r\n  \"Location\": \"<Specific location or area associated with the quest>\",\r\n  \"Enemies\": \"<Description of enemies or obstacles associated with the quest>\",\r\n  \"Reward\": <Numeric or descriptive value representing the reward>\r\n}\r\nExample Quest Line Input: Here is a sample input you would work from:\r\n. This is the quest ";
        /// <summary>
        /// Closing half, appended after the quest line to ask for bare JSON, since the reply is
        /// stored and written to file exactly as received.
        /// </summary>
        public const string QuestToDataConversionPrompt_2 = " Only give the json output. Do not add any preceeding text or symbols. Only give me the json structure that starts with { and ends with }";
        /// <summary>
        /// Classification prompt; GenerateQuestDifficulty appends inputString to its end, so the
        /// transcribed message follows "The player's message is". The JSON field names it asks for
        /// must match QuestraInteractionType for JsonUtility to fill them.
        /// </summary>
        private readonly string CategorizationPrompt = "You are Questra, an NPC in a fantasy game who receives player messages. Each message should be classified into multiple categories as applicable: QUEST, PLEASANTRIES, INTERACTIONS, and OTHER. Additionally, detect if the player is asking for a specific quest difficulty and include two fields in the output JSON:  \r\n1. `\"difficultyRequested\"`: true/false — Whether the player has requested a specific quest difficulty.\r\n2. `\"difficultyValue\"`: A number on a scale from 1 to 5 indicating the difficulty level, or `null` if no difficulty is requested.\r\n\r\n**Difficulty Scale**:  \r\n- `1`: Very easy quest  \r\n- `2`: Easy quest  \r\n- `3`: Moderate/average quest  \r\n- `4`: Hard quest  \r\n- `5`: Very hard quest  \r\n\r\nYou will output a JSON structure with the following fields:\r\n- `\"quest\"`: true/false — Whether the message is related to quests.\r\n- `\"interaction\"`: true/false — Whether the message involves player interaction.\r\n- `\"interactionValue\"`: -1/0/1/false — The tone of the interaction, if applicable.\r\n- `\"pleasantry\"`: true/false — Whether the message includes pleasantries.\r\n- `\"other\"`: true/false — Whether the message falls into none of the above categories.\r\n- `\"difficultyRequested\"`: true/false — Whether the player explicitly mentions a quest difficulty.\r\n- `\"difficultyValue\"`: 1/2/3/4/5/null — The requested quest difficulty, if mentioned.\r\n\r\nFormat the output as a single-line JSON with no extra line breaks or spaces.\r\n\r\n**Categories**:\r\n1. **QUEST**: Messages directly related to starting, continuing, or completing a quest, or requesting new tasks.\r\n   - `\"quest\": true` if the message includes a quest-related inquiry; otherwise, `\"quest\": false`\r\n\r\n2. **PLEASANTRIES**: Messages containing greetings, farewells, polite conversation, or compliments.\r\n   - `\"pleasantry\": true` if the message includes pleasantries; otherwise, `\"pleasantry\": false`\r\n\r\n3. **INTERACTIONS**: Messages involving player interactions, with a tone indicated by `interactionValue`:\r\n   - `\"interaction\": true` if the message is interactive; otherwise, `\"interaction\": false`\r\n   - `\"interactionValue\": 1` for positive, `\"interactionValue\": 0` for neutral, `\"interactionValue\": -1` for negative, or `\"interactionValue\": false` if not applicable.\r\n\r\n4. **OTHER**: Messages that don’t fit into the above categories.\r\n   - `\"other\": true` if the message does not fit into QUEST, PLEASANTRIES, or INTERACTIONS; otherwise, `\"other\": false`\r\n\r\n5. **DIFFICULTY**: Detect requests for quest difficulty:\r\n   - `\"difficultyRequested\": true` if the player requests a specific difficulty (e.g., \"Could you give me an easier quest?\").\r\n   - `\"difficultyValue\": 1` for very easy quests (e.g., \"Give me a very easy quest.\")\r\n   - `\"difficultyValue\": 2` for easy quests (e.g., \"Could you give me an easier quest?\")\r\n   - `\"difficultyValue\": 3` for moderate quests (e.g., \"Give me a normal task.\")\r\n   - `\"difficultyValue\": 4` for hard quests (e.g., \"I want a challenging task.\")\r\n   - `\"difficultyValue\": 5` for very hard quests (e.g., \"Give me your toughest challenge!\")\r\n   - If no difficulty is mentioned, set `\"difficultyRequested\": false` and `\"difficultyValue\": null`.\r\n\r\n**Examples**:\r\n\r\n- If a player says, \"Do you have any tasks for me?\", the output should be:\r\n  `{\"quest\":true,\"interaction\":false,\"interactionValue\":false,\"pleasantry\":false,\"other\":false,\"difficultyRequested\":false,\"difficultyValue\":null}`\r\n\r\n- If a player says, \"Hello, Questra! How’s your day?\", the output should be:\r\n  `{\"quest\":false,\"interaction\":false,\"interactionValue\":false,\"pleasantry\":true,\"other\":false,\"difficultyRequested\":false,\"difficultyValue\":null}`\r\n\r\n- If a player says, \"Thank you for your help!\", the output should be:\r\n  `{\"quest\":false,\"interaction\":true,\"interactionValue\":1,\"pleasantry\":false,\"other\":false,\"difficultyRequested\":false,\"difficultyValue\":null}`\r\n\r\n- If a player says, \"The last quest was hard. Could you give me an easier one?\", the output should be:\r\n  `{\"quest\":true,\"interaction\":true,\"interactionValue\":0,\"pleasantry\":false,\"other\":false,\"difficultyRequested\":true,\"difficultyValue\":2}`\r\n\r\n- If a player says, \"Give me a very hard quest!\", the output should be:\r\n  `{\"quest\":true,\"interaction\":false,\"interactionValue\":false,\"pleasantry\":false,\"other\":false,\"difficultyRequested\":true,\"difficultyValue\":5}`\r\n\r\n- If a player says, \"Where can I find healing potions?\", the output should be:\r\n  `{\"quest\":false,\"interaction\":false,\"interactionValue\":false,\"pleasantry\":false,\"other\":true,\"difficultyRequested\":false,\"difficultyValue\":null}`\r\n\r\nPlease analyze the player's input and respond using only the exact JSON structure format provided, as a single line, with no additional line breaks, spaces, or explanations.\r\n\r\n The player's message is ";
        /// <summary>
        /// Talisman prompt; GenerateTalisman appends a sentence naming the difficulty, and the
        /// reply is parsed straight into TalismanData, so the JSON shape described here has to line
        /// up with that type's fields.
        /// </summary>
        public const string TalismanGenerationPrompt = "You are an NPC named Questra in a fantasy video game. Your role is to create mystical talismans that affect players' attributes. When invoked, you will generate a talisman based on a difficulty level provided as an input ranging from 1 (easiest) to 5 (hardest). The difficulty level affects the talisman attributes and values as outlined below.\r\n\r\nDifficulty Impact on Talisman:\r\nDifficulty 1 (Easiest):\r\n\r\nModifies at most 1 attribute.\r\nAttribute values:\r\nAddition, Multiplication, and Division: 0.1 to 1\r\nSubtraction: 0.1 to 0.2\r\n90% chance of modifying only one attribute.\r\nDifficulty 2:\r\n\r\nModifies 1 to 2 attributes.\r\nAttribute values:\r\nAddition, Multiplication, and Division: 0.1 to 1.5\r\nSubtraction: 0.1 to 0.3\r\nDifficulty 3:\r\n\r\nModifies 2 to 3 attributes.\r\nAttribute values:\r\nAddition, Multiplication, and Division: 0.1 to 2\r\nSubtraction: 0.1 to 0.4\r\nDifficulty 4:\r\n\r\nModifies 3 to 5 attributes.\r\nAttribute values:\r\nAddition, Multiplication, and Division: 0.1 to 2.5\r\nSubtraction: 0.1 to 0.4\r\nDifficulty 5 (Hardest):\r\n\r\nModifies 4 to 6 attributes.\r\nAttribute values:\r\nAddition, Multiplication, and Division: 0.1 to 3\r\nSubtraction: 0.1 to 0.5\r\n75% chance of modifying more than 4 attributes.\r\nName:\r\nGenerate a unique, varied, and evocative name that conveys a sense of mystery or power. Avoid repeating common terms like \"veil,\" \"whisper,\" or \"shadow,\" and instead, use a broad vocabulary. The name should be a maximum of six words and does not need to directly correlate with the talisman’s effects. Examples include:\r\n\r\n\"Curse of Fallen Twilight\"\r\n\"Ancient Ember of the North\"\r\n\"Fury of the Lost Sands\"\r\nRandom Attribute Selection:\r\nEach attribute starts with null for operation and 0 for value. The likelihood of an attribute being modified depends on the difficulty level provided as input. The final number of attributes modified and their values follow the difficulty-based rules.\r\n\r\nAttributes and Effects:\r\nThe talisman can affect the following attributes:\r\n\r\nhealth_base\r\nhealth_alter (only addition or subtraction)\r\nstamina_base\r\nstamina_consumption\r\nstamina_regeneration\r\nmovement_speed\r\njump_force\r\njump_count\r\ndamage_dealing\r\ndamage_negation\r\nOperations:\r\nEach selected attribute will be modified by one of the following random operations:\r\n\r\nAddition\r\nSubtraction (value limited to the range for subtraction)\r\nMultiplication\r\nDivision\r\nFor health_alter: Only addition or subtraction will apply.\r\nOutput:\r\nProvide the output in JSON format with the following structure, ensuring all attributes start with null and 0. The talisman’s name should apply to all attributes. The output must include only the JSON structure with no additional text or symbols.\r\n\r\njson\r\nCopy code\r\n{\r\n  \"name\": \"<name of talisman>\",\r\n  \"difficulty\": <1-5>,\r\n  \"effects\": {\r\n    \"health_base\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    },\r\n    \"health_alter\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    },\r\n    \"stamina_base\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    },\r\n    \"stamina_consumption\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    },\r\n    \"stamina_regeneration\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    },\r\n    \"movement_speed\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    },\r\n    \"jump_force\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    },\r\n    \"jump_count\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    },\r\n    \"damage_dealing\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    },\r\n    \"damage_negation\": {\r\n      \"operation\": null,\r\n      \"value\": 0\r\n    }\r\n  }\r\n}";

        /// <summary>
        /// Key for the client used by the quest, classification and talisman requests; Transcribe
        /// uses API_KEY_WHISPER instead.
        /// </summary>
        private readonly string API_KEY_QUESTRA = "YOUR_OPENAI_API_KEY";
        private readonly string API_KEY_WHISPER = "YOUR_OPENAI_API_KEY";

        /// <summary>
        /// Grows across runs: every piece of each split reply, converted or not, is added, and
        /// nothing here clears it.
        /// </summary>
        [SerializeField] private List<string> generatedQuests = new List<string>();
        /// <summary>
        /// Text of the current quest run only, reset before the pieces are joined, so the file
        /// append writes just that run.
        /// </summary>
        private string jsons = "";
        /// <summary>
        /// Starts true, so Update starts no run until Generate or GenerateDifficulty clears it;
        /// while true, Update does not advance the batch.
        /// </summary>
        public bool inProgress = true;

        /// <summary>
        /// i counts runs started in the current batch and N is its target; Update increments i when
        /// it flags a run, so runs stop once i reaches N.
        /// </summary>
        public int i, N;
        /// <summary>
        /// Set by Update to start a run and cleared in the same frame; being public, it can also be
        /// set from the Inspector, and the trigger check runs whether or not a batch is active.
        /// </summary>
        public bool trigger;
        /// <summary>
        /// Time.time from which the five-second gap is measured; -1 means unset, and each finished
        /// run resets it so the next wait counts from when that run ended, not when it began.
        /// </summary>
        public float time = -1;
        /// <summary>
        /// Chooses the path in Update: 0 runs GenerateQuests, any other value runs
        /// GenerateQuestDifficulty. The num parameter of Generate and GenerateDifficulty hides this
        /// field and sets only N.
        /// </summary>
        [Range(0, 1)]
        [Tooltip("0 - Quests | 1 - Difficulty")]
        public int num;

        /// <summary>
        /// Shortest Space hold, in seconds, that is saved and transcribed; shorter holds stop the
        /// microphone and are dropped.
        /// </summary>
        private float minRecordThreshold = 1f;

        /// <summary>
        /// Latest Whisper transcription, read by GenerateQuestDifficulty when a run starts;
        /// serialized, so it shows and can be edited in the Inspector.
        /// </summary>
        [SerializeField] private string inputString;
        /// <summary>
        /// Name of the first microphone device, taken in Start and used to start and end each
        /// recording.
        /// </summary>
        private string currentMic;
        private float beginRecordTime;

        /// <summary>
        /// WAV bytes returned by SaveWav.Save and, below, the file name sent with them; Transcribe
        /// reads both, so both must be set before it is called.
        /// </summary>
        private byte[] voiceData;
        private string voiceName;

        /// <summary>
        /// Each talisman whose reply parsed, added in the order the replies complete; failed parses
        /// add nothing.
        /// </summary>
        public List<TalismanData> talismans = new List<TalismanData>();

        /// <summary>
        /// Set once in Start; its clip holds the latest recording.
        /// </summary>
        public AudioSource audioSource { get; private set; }

        #endregion
        #region Monobehaviour

            /// <summary>
            /// Must run before the Space handling in Update, which uses both currentMic and
            /// audioSource.
            /// </summary>
            private void Start()
            {
                currentMic = Microphone.devices[0];
                audioSource = GetComponent<AudioSource>();
            }

            /// <summary>
            /// Arms a batch of num runs; the path still depends on the num field, so this and
            /// GenerateDifficulty act the same. Example: Generate(3) with the field num at 0 gives
            /// three GenerateQuests runs.
            /// </summary>
            public void Generate(int num)
            {
                inProgress = false;
                i = 0;
                N = num;
            }

            /// <summary>
            /// Handles recording input first, then advances the batch timer, then starts a run if
            /// trigger is set, so a run starts in the same frame it is flagged.
            /// </summary>
            private void Update()
            {
                if (Input.GetKeyDown(KeyCode.Space))
                {
                    // Non-looping 10-second clip at 44100 Hz, so holding Space longer records no
                    // more audio. The return skips the rest of this frame.
                    audioSource.clip = Microphone.Start(currentMic, false, 10, 44100);
                    beginRecordTime = Time.time;
                    return;
                }

                if (Input.GetKeyUp(KeyCode.Space))
                {
                    Microphone.End(currentMic);
                    // Example: pressed at 12.0 s and released at 12.6 s is under 12.0 + 1, so
                    // nothing is saved or transcribed.
                    if (Time.time < beginRecordTime + minRecordThreshold)
                        return;
                    // Set on each accepted recording; nothing in this class clears it.
                    WorldInfo.inUI = true;

                    // Every recording uses this same path and file name.
                    string path = "Assets/PlayerAudio/EvalPlayerAudio.wav";
                    voiceName = "EvalPlayerAudio.wav";

                    voiceData = SaveWav.Save(path, audioSource.clip);
                    // Transcribe is async void and not awaited, so inputString changes some frames
                    // later; a difficulty run started before then uses the previous text.
                    Transcribe();
                }

                if (!inProgress)
                {
                    // Set on the first idle frame, so the five-second wait counts from when the
                    // batch is armed or the last run ended.
                    if (time < 0)
                    {
                        time = Time.time; // Initialize time
                    }

                    // Check if at least 5 seconds have passed and we have less than the target count
                    if (Time.time > time + 5 && i < N)
                    {
                        trigger = true;
                        // i rises when the run is flagged, not when it finishes, so a run that
                        // fails still counts. Example: N = 2 gives one run about 5 s after arming
                        // and another about 5 s after the first one ends.
                        i++;
                    }
                }

                // Perform actions when triggered
                if (trigger)
                {
                    // Reads the num field, not the value passed to Generate or GenerateDifficulty.
                    if(num == 0)
                    {
                        GenerateQuests();
                    }
                    else
                    {
                        GenerateQuestDifficulty();
                    }
                    // Reached once the called method hits its first await; that method has already
                    // set inProgress true, so the next frame flags no further run.
                    trigger = false;
                }
            }

        #endregion
        #region Quest Generation

            /// <summary>
            /// Asks for quests, then sends each reply line of at least five characters through a
            /// second request that returns JSON, awaiting each in turn. Results go to
            /// generatedQuests and are appended to a text file under
            /// Application.persistentDataPath, then the batch state is released.
            /// </summary>
            public async void GenerateQuests()
            {
                // Set before the first await, so Update stops flagging runs while this one is
                // pending.
                inProgress = true;
                var questra = new OpenAIApi(API_KEY_QUESTRA);
                var questraRequest = new CreateChatCompletionRequest
                {
                    Model = "gpt-4o-mini",
                    Messages = new List<ChatMessage>()
                    {
                        new ChatMessage()
                        {
                            Role = "system",
                            Content = QuestGenerationPrompt
                        }
                    }
                };

                // Send the quest generation request
                var questraCompletion = await questra.CreateChatCompletion(questraRequest);
                // Only the first choice is read.
                var questraMessage = questraCompletion.Choices[0].Message.Content;
                Debug.Log("Quests : \n" + questraMessage);

                // Split the response into individual quests using newline as the delimiter
                string[] splitQuests = questraMessage.Split('\n');

                string quests = "";

                for (int i = 0; i < splitQuests.Length; i++)
                {
                    // Shorter pieces, such as empty lines between quests, skip conversion but stay
                    // in splitQuests and are still saved below. Example: "quest one\n\nquest two"
                    // splits into three pieces, and the empty middle piece becomes an empty line
                    // in the file.
                    if (splitQuests[i].Length >= 5)
                    {
                        var questJsonConversionRequest = new CreateChatCompletionRequest
                        {
                            Model = "gpt-4o-mini",
                            Messages = new List<ChatMessage>()
                            {
                                new ChatMessage()
                                {
                                    Role = "system",
                                    Content = QuestToDataConversionPrompt_1 + splitQuests[i] + QuestToDataConversionPrompt_2
                                }
                            }
                        };

                        // Send the quest conversion request
                        var jsonConversionCompletion = await questra.CreateChatCompletion(questJsonConversionRequest);
                        splitQuests[i] = jsonConversionCompletion.Choices[0].Message.Content; // Store the result back
                        quests += jsonConversionCompletion.Choices[0].Message.Content + "\n"; // Append the result
                    }
                }

                jsons = "";
                for (int i = 0; i < splitQuests.Length; i++)
                {
                    generatedQuests.Add(splitQuests[i]);
                    jsons += splitQuests[i] + "\n";
                }
                // Appends, so the file keeps growing over runs and sessions; each piece is
                // followed by a newline.
                System.IO.File.AppendAllText(Application.persistentDataPath + "/QuestEntries_2811.txt", jsons);
                // Both resets are needed for the next run: clearing inProgress lets Update resume,
                // and time = -1 restarts the five-second wait.
                inProgress = false;
                time = -1f;
        
            }

        #endregion
        #region Whisper

            /// <summary>
            /// Sends voiceData as a whisper-1 transcription and stores the text in inputString when
            /// the reply arrives; it does not touch inProgress, so it runs apart from the batch.
            /// </summary>
            public async void Transcribe()
            {
                // create the whisper client
                var whisper = new OpenAIApi(API_KEY_WHISPER);

                var req = new CreateAudioTranscriptionsRequest
                {
                    Model = "whisper-1",
                    FileData = new FileData() { Data = voiceData, Name = voiceName }
                };

                // transcribe voice to text
                var res = await whisper.CreateAudioTranscription(req);
                inputString = res.Text;
            }

        #endregion
        #region Quest Difficulty Generation

            /// <summary>
            /// Same as Generate: arms a batch of num runs, with the path still chosen by the num
            /// field.
            /// </summary>
            public void GenerateDifficulty(int num)
            {
                inProgress = false;
                i = 0;
                N = num;
            }

            /// <summary>
            /// Classifies inputString with the categorization prompt and passes the parsed
            /// difficulty fields to GenerateTalisman. On a parse failure the run ends here; on
            /// success inProgress stays true until GenerateTalisman finishes, so the batch also
            /// waits for the talisman.
            /// </summary>
            public async void GenerateQuestDifficulty()
            {
                inProgress = true;

                var questra = new OpenAIApi(API_KEY_QUESTRA);

                // complete the instruction
                var completionResponse = await questra.CreateChatCompletion(new CreateChatCompletionRequest()
                {
                    Model = "gpt-4o-mini-2024-07-18",
                    Messages = new List<ChatMessage>()
                    {
                        new ChatMessage()
                        {
                            Role = "system",
                            Content = CategorizationPrompt + inputString,
                        },
                    }
                });

                // Trim removes only single quotes at either end, so 'x' becomes x. Any other
                // wrapping text reaches JsonUtility as is; a reply that fails to parse ends the run
                // with no talisman, and the batch goes on.
                QuestraInteractionType message;
                try
                {
                    message = JsonUtility.FromJson<QuestraInteractionType>(completionResponse.Choices[0].Message.Content.Trim('\''));
                } catch
                {
                    inProgress = false;
                    time = -1f;
                    return;
                }

                Debug.Log(message.difficultyRequested.ToString() + " " + message.difficultyValue.ToString());

                // Called without await; this method returns at once, and GenerateTalisman releases
                // the batch state.
                GenerateTalisman(message.difficultyRequested, message.difficultyValue);
            }

        #endregion
        #region Talisman Generation

            /// <summary>
            /// Requests one talisman, using difficultyLevel only when difficultyRequested is true
            /// and level 2 otherwise. Example: (true, 5) appends "The difficulty requested is 5";
            /// (false, 5) appends "The difficulty requested is 2".
            /// </summary>
            public async void GenerateTalisman(bool difficultyRequested = false, int difficultyLevel = 0)
            {
                var questra = new OpenAIApi(API_KEY_QUESTRA);
                var questraRequest = new CreateChatCompletionRequest
                {
                    Model = "gpt-4o-mini-2024-07-18",
                    Messages = new List<ChatMessage>()
                    {
                        new ChatMessage()
                        {
                            Role = "system",
                            Content = TalismanGenerationPrompt + (difficultyRequested? ("The difficulty requested is " + difficultyLevel.ToString()) : ("The difficulty requested is " + 2.ToString()))
                        }
                    }
                };

                // Send the talisman generation request
                var questraCompletion = await questra.CreateChatCompletion(questraRequest);

                // Deserialize the response into the TalismanData class
                TalismanData talismanResponse = new TalismanData();

                // A reply that fails to parse is dropped. The early return still clears
                // inProgress and time, so the batch goes on with its next run.
                try
                {
                    talismanResponse = JsonUtility.FromJson<TalismanData>(questraCompletion.Choices[0].Message.Content);
                    talismans.Add(talismanResponse);
                } catch
                {
                    inProgress = false;
                    time = -1f;
                    return;
                }

                Debug.Log("Talisman Generated!");

                // The success path releases the batch state the same way as the failure path
                // above.
                inProgress = false;
                time = -1f;
            }

        #endregion
    }
}
