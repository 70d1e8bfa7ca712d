// The scenes, built in code from the game's own classes as the editor would lay them out: plain placeholder
// assets (silent clips, blank sprites, placeholder animation clips named as the animation holders expect),
// assets filled with JsonUtility.FromJsonOverwrite, and every serialized reference set.
using System.Collections.Generic;
using System.Reflection;
using CALBERIA.Evaluation;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CALBERIA.Example
{
    /// <summary>
    /// Builds each scene by creating objects and wiring every reference in code; Game calls helper
    /// methods that create assets before the objects that hold them.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The masks in WorldSettingsJson are one bit shifted by each of these, 1 &lt;&lt; 8 = 256,
        /// 1 &lt;&lt; 9 = 512 and 1 &lt;&lt; 10 = 1024, so both must change together.
        /// </summary>
        public const int PlayerLayer = 8;
        public const int EnemyLayer = 9;
        public const int GroundLayer = 10;

        /// <summary>
        /// JsonUtility ignores keys that match no field, so a misspelled name here silently leaves
        /// that WorldSettings default in place.
        /// </summary>
        private const string WorldSettingsJson = "{\"_playerLayer\":256,\"_enemyLayer\":512,\"_groundLayer\":1024,\"_gravityForce\":20," +
            "\"_BARREN_SPEED_MULTIPLIER\":1,\"_GRASS_SPEED_MULTIPLIER\":1,\"_SAND_SPEED_MULTIPLIER\":0.8,\"_SNOW_SPEED_MULTIPLIER\":0.9," +
            "\"_BARREN_FRICTION_MULTIPLIER\":0.9,\"_GRASS_FRICTION_MULTIPLIER\":0.85,\"_SAND_FRICTION_MULTIPLIER\":0.8,\"_SNOW_FRICTION_MULTIPLIER\":0.95}";

        private const string ControlsText = "CONTROLS  Move: stick  Jump: B1  Roll: B6  Attack: B7  Inventory: B4 (D-pad, swap B5, discard B3)  Stats: hold B10  Debug: B0";

        /// <summary>
        /// Registers the build list (0 menu, 1 game) and opens the menu.
        /// </summary>
        public static void Start()
        {
            SceneManager.RegisterScene(0, Menu);
            SceneManager.RegisterScene(1, Game);
            // Both builders are registered first; the menu is then built by a direct call.
            Menu();
        }

        public static void Menu()
        {
            GameObject menu = Obj("Menu");
            MenuManager manager = menu.AddComponent<MenuManager>();
            manager.PressText = Text("PressText", menu.transform, "Press X to start");
            manager.XButton = Img("XButton", menu.transform);
            manager.blinkSpeed = 3f;

            MenuBGMManager music = Obj("MenuMusic").AddComponent<MenuBGMManager>();
            music.bossTracks = new List<AudioClip> { Clip("MenuTrack1", 60f), Clip("MenuTrack2", 75f) };
        }

        public static void Game()
        {
            GameObject hud = Obj("HUD");

            // The settings asset exists only in memory; its values come from WorldSettingsJson in
            // the next step.
            WorldSettings settings = ScriptableObject.CreateInstance<WorldSettings>();
            JsonUtility.FromJsonOverwrite(WorldSettingsJson, settings);
            Obj("WorldInfo").AddComponent<WorldInfo>().worldSettings = settings;

            // Terrain and map objects come first because the noise generator, the enemy prefabs
            // and their MoveRecorders below take terrainData and mapObjectData.
            TerrainData terrainData = Terrain();
            MapObjectData mapObjectData = MapObjects();

            PlayerStatManager stats = Obj("PlayerStatManager").AddComponent<PlayerStatManager>();
            stats.playerStats = ScriptableObject.CreateInstance<PlayerStatsSO>();
            stats.healthText = Text("Health", hud.transform, "");
            stats.maxHealthText = Text("MaxHealth", hud.transform, "");
            stats.staminaText = Text("Stamina", hud.transform, "");
            stats.maxStaminaText = Text("MaxStamina", hud.transform, "");

            stats.inventoryManager = Inventory();

            // At x 256, z 256 the player stands at the centre of the 512 by 512 terrain, where the
            // four biome quadrants meet, 3 units up.
            GameObject playerObject = Obj("Player", null, PlayerLayer);
            playerObject.transform.position = new Vector3(256f, 3f, 256f);
            GameObject playerSprite = Obj("PlayerSprite", playerObject.transform);
            // Clip names in run, roll, attack order, as Controller takes them.
            playerSprite.AddComponent<Animator>().runtimeAnimatorController = Controller("Run_Down", "Roll_Down", "Attack_Down_Left");
            SpriteRenderer playerFX = playerSprite.AddComponent<SpriteRenderer>();
            playerFX.sprite = Blank("Player");
            Entity player = playerObject.AddComponent<Entity>();
            // Set reaches Entity's private "PlayerFX" field by name, so renaming that field breaks
            // this call.
            Set(player, "PlayerFX", playerFX);
            stats.player = player;

            TerrainNoiseGen noiseGen = Obj("TerrainNoiseGen").AddComponent<TerrainNoiseGen>();
            JsonUtility.FromJsonOverwrite("{\"roomSize\":20,\"MaxObjectsPerPoint\":1}", noiseGen);
            noiseGen.terrainData = terrainData;
            noiseGen.mapObjectData = mapObjectData;
            noiseGen.player = player;
            Set(noiseGen, "TerrainNoiseCompute", TerrainComputeKernels.Create());

            QuestManager quests = Obj("QuestManager").AddComponent<QuestManager>();
            Set(quests, "EnemyEntityPrefab", Enemy("Enemy", terrainData));
            Set(quests, "Player", player);
            Set(quests, "closestQuestEnemyPointer", Img("QuestPointer", hud.transform).transform);

            // Questra needs no references of its own; BossManager below takes it, and its Awake
            // makes it Questra.instance.
            Questra questra = Obj("Questra").AddComponent<Questra>();

            // The boss canvas, health bar and name label sit under the HUD; the guiding light is a
            // child of the player, so it moves with the player.
            GameObject bossCanvas = Obj("BossCanvas", hud.transform);
            GameObject guidingLight = Obj("GuidingLight", playerObject.transform);
            guidingLight.AddComponent<SpriteRenderer>().sprite = Blank("GuidingLight");
            BossManager bosses = Obj("BossManager").AddComponent<BossManager>();
            Set(bosses, "terrainNoiseGen", noiseGen);
            Set(bosses, "questra", questra);
            Set(bosses, "BossCanvas", bossCanvas);
            Set(bosses, "BossHealthBar", Img("BossHealthBar", bossCanvas.transform));
            Set(bosses, "BossName", Text("BossName", bossCanvas.transform, ""));
            Set(bosses, "guidingLightTransform", guidingLight.transform);
            // BossManager takes the player's transform, while QuestManager above takes the Entity.
            Set(bosses, "Player", playerObject.transform);
            // Same layout as the quest enemy, but a separate prefab named Boss.
            bosses.BossPrefab = Enemy("Boss", terrainData);

            BGMManager bgm = Obj("BGMManager").AddComponent<BGMManager>();
            bgm.bossManager = bosses;
            bgm.ambientTracks = new List<AudioClip> { Clip("AmbientTrack1", 90f), Clip("AmbientTrack2", 80f) };
            bgm.bossTracks = new List<AudioClip> { Clip("BossTrack1", 70f), Clip("BossTrack2", 65f) };

            SFXManager sfx = Obj("SFXManager").AddComponent<SFXManager>();
            // Lengths in seconds: 0.4 for player actions, 0.3 for landings, longer for kills and
            // Questra's two clips.
            sfx.playerAttackSound = Clip("PlayerAttack", 0.4f);
            sfx.playerRollingSound = Clip("PlayerRoll", 0.4f);
            sfx.playerDamageSound = Clip("PlayerDamage", 0.4f);
            sfx.landGrass = Clip("LandGrass", 0.3f);
            sfx.landBarren = Clip("LandBarren", 0.3f);
            sfx.landSand = Clip("LandSand", 0.3f);
            sfx.landSnow = Clip("LandSnow", 0.3f);
            sfx.enemyKillSound = Clip("EnemyKill", 0.6f);
            sfx.bossKillSound = Clip("BossKill", 1.2f);
            sfx.QuestraManifesting = new List<AudioClip> { Clip("QuestraManifesting1", 1.5f), Clip("QuestraManifesting2", 1.5f) };

            GameObject controls = Obj("Controls", hud.transform);
            Text("ControlsHelp", controls.transform, ControlsText);
            PlayerControlsManager controlsManager = Obj("PlayerControlsManager").AddComponent<PlayerControlsManager>();
            controlsManager.ControlsHolder = controls;
            // Reads each manager's AudioSource; no code here adds one, so these are null unless
            // those components bring their own.
            controlsManager._BGMManager = bgm.GetComponent<AudioSource>();
            controlsManager._SFXManager = sfx.GetComponent<AudioSource>();
            controlsManager.volumeText = Text("Volume", controls.transform, "");
            controlsManager.currentVolume = 7;

            GameObject statsHolder = Obj("Stats", hud.transform);
            StatShow statShow = Obj("StatShow").AddComponent<StatShow>();
            statShow.statsHolder = statsHolder;
            // All ten labels share the name "Stats"; only the field each is written to tells them
            // apart, and every name in this list must exist on StatShow.
            foreach (string field in new[] { "healthText", "staminaText", "healthAlterText", "staminaConText", "staminRegText",
                "moveSpeedText", "jumpForceText", "jumpCountText", "damageNegationText", "damageDealingText" })
                Set(statShow, field, Text("Stats", statsHolder.transform, ""));

            GameManager game = Obj("GameManager").AddComponent<GameManager>();
            game.Player = player;
            game.YouDiedScreen = Obj("YouDiedScreen", hud.transform);
            Text("YouDied", game.YouDiedScreen.transform, "YOU DIED");

            GameObject evaluation = Obj("QuestCoherenceEvaluation");
            // The AudioSource is added first, so it is already on the object when
            // QuestCoherenceEvaluation is added.
            evaluation.AddComponent<AudioSource>();
            evaluation.AddComponent<QuestCoherenceEvaluation>();
        }

        private static TerrainData Terrain()
        {
            TerrainData terrainData = new TerrainData();
            // 513 = 512 + 1, the power-of-two-plus-one size Unity heightmaps use; the alphamap is
            // 512 to match the splat array.
            terrainData.heightmapResolution = 513;
            terrainData.alphamapResolution = 512;
            // 512 units across in x and z and 256 high; with a 512 alphamap, one splat texel
            // covers one unit.
            terrainData.size = new Vector3(512f, 256f, 512f);
            // The four biomes in four quadrants: barren, grass, sand, snow.
            float[,,] splat = new float[512, 512, 4];
            // Layer is (x < 256 ? 0 : 1) + (y < 256 ? 0 : 2): x 300, y 100 gives 1; x 100, y 300
            // gives 2; x 300, y 300 gives 3. These match the MapType ids, and each texel has
            // weight 1 on one layer only.
            for (int y = 0; y < 512; y++)
                for (int x = 0; x < 512; x++)
                    splat[y, x, (x < 256 ? 0 : 1) + (y < 256 ? 0 : 2)] = 1f;
            // Written from corner (0, 0), so the 512 by 512 array covers the whole alphamap.
            terrainData.SetAlphamaps(0, 0, splat);

            // The Terrain sits on GroundLayer, the 1024 mask in WorldSettingsJson.
            Obj("Terrain", null, GroundLayer).AddComponent<Terrain>().terrainData = terrainData;
            return terrainData;
        }

        private static MapObjectData MapObjects()
        {
            MapObjectData data = ScriptableObject.CreateInstance<MapObjectData>();
            data.mapObjects = new List<MapObjects>();
            data.treeObjectMaterials = new List<Material>();
            data.rockObjectMaterials = new List<Material>();
            // Entries go in MapType order (barren 0 to snow 3), so mapObjects and both
            // Standard-shader material lists can be indexed by biome id.
            foreach (string biome in new[] { "Barren", "Grass", "Sand", "Snow" })
            {
                GameObject tree = Prefab(biome + "Tree");
                tree.AddComponent<MeshRenderer>();
                GameObject rock = Prefab(biome + "Rock");
                rock.AddComponent<MeshRenderer>();
                data.mapObjects.Add(new MapObjects { name = biome, treeObjects = new List<GameObject> { Engine.MakePrefab(tree) }, rockObjects = new List<GameObject> { Engine.MakePrefab(rock) } });
                data.treeObjectMaterials.Add(new Material(Shader.Find("Standard")) { name = biome + "Tree" });
                data.rockObjectMaterials.Add(new Material(Shader.Find("Standard")) { name = biome + "Rock" });
            }
            return data;
        }

        private static InventoryManager Inventory()
        {
            // The slot is built inactive with its three images as children, then handed to
            // MakePrefab as the inventory's item prefab.
            GameObject slot = Prefab("InventorySlot");
            InventoryItem item = slot.AddComponent<InventoryItem>();
            item.BG = Img("BG", slot.transform);
            item.Main = Img("Main", slot.transform);
            item.Icon = Img("Icon", slot.transform);

            // The holder takes the highlight, name, effects and tip children that the inventory
            // manager is wired to.
            GameObject holder = Obj("Inventory");
            InventoryManager inventory = Obj("InventoryManager").AddComponent<InventoryManager>();
            Set(inventory, "inventoryItemPrefab", Engine.MakePrefab(slot));
            Set(inventory, "inventoryHolderTransform", holder.transform);
            // Set finds the field by this exact string, so it must match the declared name letter
            // for letter.
            Set(inventory, "hightlight", Img("Highlight", holder.transform).transform);
            Set(inventory, "itemName", Text("ItemName", holder.transform, ""));
            Set(inventory, "itemEffects", Text("ItemEffects", holder.transform, ""));
            Set(inventory, "activeTalismanTip", Obj("ActiveTalismanTip", holder.transform).transform);
            Set(inventory, "inventoryTip", Obj("InventoryTip", holder.transform).transform);
            // Three icon sprites in a fixed order: the quest icon first, then two talisman icons.
            Set(inventory, "IconSprites", new List<Sprite> { Blank("QuestIcon"), Blank("TalismanIcon1"), Blank("TalismanIcon2") });
            return inventory;
        }

        /// <summary>
        /// Child 0 holds the animator and sprite, child 1 the MoveRecorder, as QuestManager and
        /// MoveRecorder expect.
        /// </summary>
        private static GameObject Enemy(string name, TerrainData terrainData)
        {
            GameObject enemy = Prefab(name, EnemyLayer);
            // Created before the MoveRecorder so it becomes child 0; swapping these two calls
            // swaps the child indices.
            GameObject sprite = Obj(name + "Sprite", enemy.transform);
            Animator animator = sprite.AddComponent<Animator>();
            // The quest enemy and the boss both get the Boss_ clip names.
            animator.runtimeAnimatorController = Controller("Boss_Walk_Down", "Boss_Roll_Down", "Boss_Attack_Down_Left");
            SpriteRenderer fx = sprite.AddComponent<SpriteRenderer>();
            fx.sprite = Blank(name);
            MoveRecorder recorder = Obj("MoveRecorder", enemy.transform).AddComponent<MoveRecorder>();
            Set(recorder, "terrain", terrainData);

            EnemyEntity entity = enemy.AddComponent<EnemyEntity>();
            entity._anim = animator;
            entity.FX = fx;
            entity.ColorSwap = new Material(Shader.Find("ColorSwap")) { name = "ColorSwap" };
            // The prefab is returned, not the scene object; callers store what MakePrefab gives
            // back.
            return Engine.MakePrefab(enemy);
        }

        private static GameObject Obj(string name, Transform parent = null, int layer = 0)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.layer = layer;
            // A null parent leaves the object at the root; worldPositionStays false keeps its
            // local position, so a child starts at its parent's origin.
            if (parent)
                gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        /// <summary>
        /// An asset: built inactive, so its scripts do not wake until it is instantiated.
        /// </summary>
        private static GameObject Prefab(string name, int layer = 0)
        {
            GameObject gameObject = Obj(name, null, layer);
            gameObject.SetActive(false);
            return gameObject;
        }

        private static TextMeshProUGUI Text(string name, Transform parent, string text)
        {
            TextMeshProUGUI label = Obj(name, parent).AddComponent<TextMeshProUGUI>();
            label.text = text;
            return label;
        }

        private static Image Img(string name, Transform parent)
        {
            return Obj(name, parent).AddComponent<Image>();
        }

        private static AudioClip Clip(string name, float seconds)
        {
            // 8000 samples per second, mono, not streamed: 0.4 s gives 3200 samples and 60 s gives
            // 480000; the int cast drops any fraction.
            return AudioClip.Create(name, (int)(seconds * 8000), 1, 8000, false);
        }

        private static Sprite Blank(string name)
        {
            return new Sprite { name = name };
        }

        /// <summary>
        /// Placeholder clips: a 0.8 s run and 0.5 s roll and attack.
        /// </summary>
        private static RuntimeAnimatorController Controller(string run, string roll, string attack)
        {
            // Only the names and lengths of the three clips are set.
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.animationClips = new[]
            {
                new AnimationClip { name = run, length = 0.8f },
                new AnimationClip { name = roll, length = 0.5f },
                new AnimationClip { name = attack, length = 0.5f }
            };
            return controller;
        }

        /// <summary>
        /// What the inspector does to a private serialized reference.
        /// </summary>
        private static void Set(object target, string field, object value)
        {
            // With these flags GetField finds private fields declared on the target's own type,
            // not private ones on a base class; a name it can't find gives null, and SetValue then
            // throws NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
