// Stand-in for the language model and the time API: builds the replies the game's prompts ask for. It tells the five
// prompt kinds (boss, quests, quest-to-JSON, categorization, talisman) apart by their own words and understands nothing else.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public static class Replies
    {
        public static readonly string[] Places = { "snowlands", "grasslands", "deserts", "barren rocky wastelands" };
        private static readonly string[][] Items =
        {
            new[] { "Frost Shards", "Glacier Pearls", "Yeti Pelts", "Icebloom Petals", "Winter Crystals" },
            new[] { "Meadow Herbs", "Golden Wheat Bundles", "Boar Tusks", "Clover Charms", "Sunpetal Flowers" },
            new[] { "Sand Scarabs", "Cactus Blooms", "Sunstone Fragments", "Dune Relics", "Scorpion Stingers" },
            new[] { "Obsidian Shards", "Ember Stones", "Bone Totems", "Iron Ore Chunks", "Ashen Relics" },
        };
        private static readonly string[][] Enemies =
        {
            new[] { "ice wolves", "frost goblins", "snow wraiths", "yeti brutes" },
            new[] { "wild boars", "bandits", "goblin raiders", "thorn sprites" },
            new[] { "sand raiders", "giant scorpions", "dust djinns", "mummified guards" },
            new[] { "stone golems", "scavenger trolls", "cinder bats", "gravel crawlers" },
        };
        private static readonly string[] QuestForms =
        {
            "Collect {0} {1} from the {2} roaming the {3}, are you ready to take on this task?",
            "Retrieve {0} {1} stolen by the {2} in the {3}, are you ready for the challenge?",
            "Gather {0} {1} guarded by the {2} across the {3}, are you ready to begin?",
        };
        private static readonly string[] NumberWords = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve" };
        private static readonly string[] BossFirst = { "Morgath", "Vexhara", "Throndir", "Kaelthor", "Ysmera", "Drogan", "Ulvric", "Sereth", "Balgrum", "Nyxara", "Corvane", "Halvard" };
        private static readonly string[] BossTitle = { "Warden", "Tyrant", "Reaver", "Colossus", "Matriarch", "Harbinger", "Executioner", "Sovereign", "Devourer", "Sentinel" };
        private static readonly (string word, int r, int g, int b)[] BossThemes =
        {
            ("Ashen", 150, 145, 140), ("Frozen", 120, 190, 240), ("Blighted", 120, 170, 60), ("Gilded", 230, 180, 60),
            ("Crimson", 210, 40, 50), ("Hollow", 110, 90, 150), ("Sunken", 40, 140, 150), ("Howling", 170, 170, 210),
        };
        private static readonly string[] TalismanNoun = { "Sigil", "Ember", "Crown", "Fang", "Relic", "Charm", "Eye", "Heart", "Seal", "Idol" };
        private static readonly string[] TalismanAdjective = { "Forgotten", "Burning", "Sunken", "Ancient", "Restless", "Silver", "Broken", "Wandering", "Thorned", "Gleaming" };
        private static readonly string[] TalismanPlace = { "Tides", "Peaks", "Sands", "Marshes", "Stars", "Depths", "Hollows", "Winds", "Ruins", "Glades" };
        public static readonly string[] Attributes =
        {
            "health_base", "health_alter", "stamina_base", "stamina_consumption", "stamina_regeneration",
            "movement_speed", "jump_force", "jump_count", "damage_dealing", "damage_negation",
        };
        private static readonly string[] Operations = { "Addition", "Subtraction", "Multiplication", "Division" };

        private const string QuestMarker = "This is the quest ";
        private const string QuestEndMarker = " Only give the json output";
        private const string PlayerMarker = "The player's message is ";
        private const string DifficultyMarker = "The difficulty requested is ";

        private static Random Rng => Random.Shared;
        private static T Pick<T>(IList<T> list) => list[Rng.Next(list.Count)];
        private static double Between(double min, double max) => Math.Round(min + Rng.NextDouble() * (max - min), 2);

        /// <summary>The model's content for a system prompt, or null when it is none of the game's prompt kinds.</summary>
        public static string Chat(string prompt)
        {
            if (prompt.Contains("Generate a JSON structure for a video game boss"))
            {
                return Boss();
            }
            if (prompt.Contains("generate 4 unique one-sentence quests"))
            {
                return Quests();
            }
            if (prompt.Contains("transforming a quest line sentence into a structured JSON") && prompt.Contains(QuestMarker))
            {
                string quest = prompt.Substring(prompt.IndexOf(QuestMarker) + QuestMarker.Length);
                int end = quest.LastIndexOf(QuestEndMarker);
                return QuestToData(end < 0 ? quest : quest.Substring(0, end));
            }
            if (prompt.Contains("Each message should be classified into multiple categories") && prompt.Contains(PlayerMarker))
            {
                return Categorize(prompt.Substring(prompt.LastIndexOf(PlayerMarker) + PlayerMarker.Length));
            }
            if (prompt.Contains("create mystical talismans") && prompt.Contains(DifficultyMarker)
                && int.TryParse(prompt.Substring(prompt.LastIndexOf(DifficultyMarker) + DifficultyMarker.Length).Trim(), out int difficulty))
            {
                return Talisman(difficulty);
            }
            return null;
        }

        /// <summary>OpenAI's chat completion reply carrying one assistant message.</summary>
        public static string Completion(string model, string content)
        {
            var message = new JObject { ["role"] = "assistant", ["content"] = content };
            // OpenAI's reply also carries a usage block with token counts; this one has none.
            return new JObject
            {
                ["id"] = "chatcmpl-standin-" + Rng.Next(),
                ["object"] = "chat.completion",
                ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ["model"] = model,
                ["choices"] = new JArray { new JObject { ["index"] = 0, ["message"] = message, ["finish_reason"] = "stop" } },
            }.ToString(Formatting.None);
        }

        /// <summary>Boss JSON: four positive multipliers summing to 6 (damage negation above 1) and five #RRGGBB colours.</summary>
        public static string Boss()
        {
            // Where the model picks any numbers, here health, damage and speed fall in 0.5 to 1.5
            // and damage negation takes the rest of 6, so 1.2, 0.8 and 1.0 leave 3.0.
            var theme = Pick(BossThemes);
            double health = Between(0.5, 1.5), damage = Between(0.5, 1.5), speed = Between(0.5, 1.5);
            var colors = new JArray();
            for (int k = 0; k < 5; k++)
            {
                double f = 0.35 + 0.2 * k;
                colors.Add("#" + Channel(theme.r * f) + Channel(theme.g * f) + Channel(theme.b * f));
            }
            return new JObject
            {
                ["name"] = Pick(BossFirst) + ", the " + theme.word + " " + Pick(BossTitle),
                ["health_multiplier"] = health,
                ["damage_multiplier"] = damage,
                ["speed_multiplier"] = speed,
                ["damage_negation_multiplier"] = Math.Round(6 - health - damage - speed, 2),
                ["colors"] = colors,
            }.ToString();
        }

        private static string Channel(double value)
        {
            return Math.Clamp((int)value + Rng.Next(-20, 21), 0, 255).ToString("X2");
        }

        /// <summary>Four one-sentence quests, one per place in shuffled order, separated by "\n".</summary>
        public static string Quests()
        {
            // The model writes its own quests; these come from fixed forms and word lists, one per
            // place.
            var order = Enumerable.Range(0, 4).OrderBy(_ => Rng.Next()).ToList();
            return string.Join("\n", order.Select(p =>
            {
                int n = Rng.Next(2, 7);
                string number = Rng.Next(2) == 0 ? n.ToString() : NumberWords[n];
                return string.Format(QuestForms[Rng.Next(QuestForms.Length)], number, Pick(Items[p]), Pick(Enemies[p]), Places[p]);
            }));
        }

        /// <summary>QuestData JSON: NumItems and Location read from the quest sentence, the rest from word lists.</summary>
        public static string QuestToData(string quest)
        {
            string lower = quest.ToLowerInvariant();
            // Reads the place and count back from the sentence by keywords rather than
            // understanding it: "three Frost Shards ... snowlands" gives place 0 and count 3, and
            // a sentence with no place word gets a random one.
            int place = lower.Contains("snow") ? 0 : lower.Contains("grass") ? 1 : lower.Contains("desert") ? 2
                : lower.Contains("wasteland") || lower.Contains("barren") ? 3 : Rng.Next(4);
            var digits = Regex.Match(lower, @"\b\d+\b");
            int count = digits.Success ? int.Parse(digits.Value) : 1;
            if (!digits.Success)
            {
                var words = Regex.Matches(lower, "[a-z]+").Select(m => m.Value);
                int index = words.Select(w => Array.IndexOf(NumberWords, w)).FirstOrDefault(i => i > 0);
                count = index > 0 ? index : 1;
            }
            string item = Items[place].FirstOrDefault(i => lower.Contains(i.ToLowerInvariant())) ?? Pick(Items[place]);
            string enemies = Enemies[place].FirstOrDefault(e => lower.Contains(e)) ?? Pick(Enemies[place]);
            return new JObject
            {
                ["QuestAim"] = "Collect " + count + " " + item + " from the " + enemies + " in the " + Places[place],
                ["ItemName"] = item,
                ["ItemDescription"] = item + ", prized relics of the " + Places[place] + " carried by the " + enemies + ".",
                ["NumItems"] = count,
                ["Location"] = Places[place],
                ["Enemies"] = char.ToUpperInvariant(enemies[0]) + enemies.Substring(1) + " that guard the " + Places[place],
                ["reward"] = Rng.Next(0, 3),
            }.ToString();
        }

        /// <summary>QuestraInteractionType JSON on one line, by simple keyword rules on the player's words.</summary>
        public static string Categorize(string words)
        {
            // Keyword tests take the place of the model's classification: "a very hard quest
            // please" gives difficulty 5 and quest true.
            string w = " " + words.ToLowerInvariant().Replace('’', '\'').Replace("questra", "") + " ";
            bool Has(params string[] keys) => keys.Any(w.Contains);
            int? difficulty =
                Has("very easy", "easiest") ? 1
                : Has("very hard", "very difficult", "toughest", "hardest") ? 5
                : Has("easy", "easier", "simple") ? 2
                : Has("normal", "moderate", "average", "medium") ? 3
                : Has("hard", "challenging", "difficult", "tough") ? 4
                : null;
            bool quest = difficulty != null || Has("quest", "task", "mission", "job", "challenge", "adventure");
            bool pleasantry = Has("hello", " hi ", " hi,", "hey", "greetings", "good morning", "good evening", "goodbye", "bye", "farewell", "how are you", "how's your");
            int? tone = Has("thank", "great", "love", "awesome", "wonderful") ? 1
                : Has("hate", "stupid", "terrible", "awful", "boring", "annoying", "useless") ? -1
                : Has("last quest", "previous", " was ", " again") ? 0
                : null;
            return new JObject
            {
                ["quest"] = quest,
                ["interaction"] = tone != null,
                ["interactionValue"] = tone == null ? (JToken)false : tone.Value,
                ["pleasantry"] = pleasantry,
                ["other"] = !quest && !pleasantry && tone == null,
                ["difficultyRequested"] = difficulty != null,
                ["difficultyValue"] = difficulty == null ? JValue.CreateNull() : difficulty.Value,
            }.ToString(Formatting.None);
        }

        /// <summary>TalismanData JSON following the prompt's table for difficulty 1..5 (clamped).</summary>
        public static string Talisman(int difficulty)
        {
            difficulty = Math.Clamp(difficulty, 1, 5);
            // Effect counts and limits follow a fixed table per difficulty, where the model
            // chooses freely: difficulty 3 changes 2 or 3 attributes by up to 2, or subtracts up
            // to 0.4.
            int count = difficulty switch
            {
                1 => Rng.NextDouble() < 0.9 ? 1 : 0,
                2 => Rng.Next(1, 3),
                3 => Rng.Next(2, 4),
                4 => Rng.Next(3, 6),
                _ => Rng.NextDouble() < 0.75 ? Rng.Next(5, 7) : 4,
            };
            double maxValue = new[] { 1, 1.5, 2, 2.5, 3 }[difficulty - 1];
            double maxSubtraction = new[] { 0.2, 0.3, 0.4, 0.4, 0.5 }[difficulty - 1];
            var modified = Attributes.OrderBy(_ => Rng.Next()).Take(count).ToList();
            var effects = new JObject();
            foreach (var attribute in Attributes)
            {
                var effect = new JObject { ["operation"] = null, ["value"] = 0 };
                if (modified.Contains(attribute))
                {
                    string operation = attribute == "health_alter" ? Operations[Rng.Next(2)] : Pick(Operations);
                    effect["operation"] = operation;
                    effect["value"] = Between(0.1, operation == "Subtraction" ? maxSubtraction : maxValue);
                }
                effects[attribute] = effect;
            }
            string name = Rng.Next(2) == 0
                ? Pick(TalismanNoun) + " of the " + Pick(TalismanAdjective) + " " + Pick(TalismanPlace)
                : Pick(TalismanAdjective) + " " + Pick(TalismanNoun) + " of " + Pick(TalismanPlace);
            return new JObject { ["name"] = name, ["difficulty"] = difficulty, ["effects"] = effects }.ToString();
        }

        /// <summary>The speech model can't be had here, so every transcription is empty.</summary>
        public static string Transcription()
        {
            return new JObject { ["text"] = "" }.ToString(Formatting.None);
        }

        /// <summary>{"dateTime": ISO local date-time in the zone}, or null for an unknown zone. Env STANDIN_DATE (yyyy-MM-dd) replaces the date.</summary>
        public static string Time(string zone)
        {
            TimeZoneInfo info;
            try
            {
                info = TimeZoneInfo.FindSystemTimeZoneById(zone ?? "");
            }
            catch (Exception)
            {
                return null;
            }
            DateTime local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, info);
            string date = Environment.GetEnvironmentVariable("STANDIN_DATE");
            if (!string.IsNullOrEmpty(date))
            {
                local = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture) + local.TimeOfDay;
            }
            return new JObject { ["dateTime"] = local.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff", CultureInfo.InvariantCulture) }.ToString(Formatting.None);
        }
    }
}
