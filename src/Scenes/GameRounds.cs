using Assets.Network;
using Network.RoundReward;
using TelraRio.GlobalComponent;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes
{
    /// <summary>
    /// What the Game scene holds for rounds, score and round rewards: the kill feed and the scoreboard, the reward
    /// manager with its settings, and the end-of-round money and level panel.
    /// </summary>
    public static class GameRounds
    {
        public static void Build(GameObject managers, GameObject canvas)
        {
            managers.AddComponent<InGameLogManager>();
            // The end-of-round displays read the player's money and experience from it.
            managers.AddComponent<NetworkStoreManager>();
            new GameObject("Rewards").AddComponent<RoundRewardManager>().Settings = Settings();
            AddStatistics(canvas);
            AddRoundEnd(canvas);
        }

        /// <summary>
        /// The RewardSettings asset's values.
        /// </summary>
        public static RewardSettings Settings()
        {
            var settings = ScriptableObject.CreateInstance<RewardSettings>();
            settings.FragSettings = new FragsHandlerSettings { fragPrice = 10 };
            settings.HeadshotSettings = new HeadshotHandlerSettings { HeadshotPrice = 5 };
            settings.KdrSettings = new KDRHandlerSettings { KdrK = 20, KdrB = 10, KdrCaseTreshold = 3, RewardItemId = new StuffItemId { Id = 37 } };
            settings.GrenadeKillSettings = new GrenadeHandlerSettings { GrenadeKillPrice = 15 };
            settings.FirstPlaceSettings = new FirstPlaceHandlerSettings { FirstPlaceMoney = 100, FirstPlaceExp = 50, RewardItemId = new StuffItemId { Id = 38 } };
            settings.PickUpHandlerSettings = new PickUpHandlerSettings { PickUpPrice = 5 };
            return settings;
        }

        /// <summary>
        /// The store's items kept with the network root, so a game server keeps what each player owns across the
        /// rounds' scene loads; the catalogue names the avatars' characters and skins, and its boosts carry their multipliers.
        /// </summary>
        public static Stuff AddStuff(GameObject root)
        {
            var stuff = root.AddComponent<Stuff>();
            stuff.AllStuff = MenuStore.Catalogue();
            return stuff;
        }

        /// <summary>
        /// The kill feed (Canvas/KillFeed) and the scoreboard (Canvas/Score), one pooled row per player.
        /// </summary>
        private static void AddStatistics(GameObject canvas)
        {
            var statistics = Ui("Score", canvas).AddComponent<StatisticsManager>();
            statistics.DefaultLineColor = new Color(0, 0, 0, 0.5f);
            statistics.LocalPLayerLineColor = new Color(0.2f, 0.6f, 0.2f, 0.5f);
            statistics.FragTablePlace = statistics.transform;
            statistics.FragMessagePlace = Ui("KillFeed", canvas).transform;
            statistics.FragMessagePrefab = EngineLoop.NewPrefab("FragMessage");
            statistics.FragMessagePrefab.AddComponent<RectTransform>();
            statistics.FragMessagePrefab.AddComponent<Text>();

            var line = EngineLoop.NewPrefab("FragLine");
            line.AddComponent<RectTransform>();
            statistics.FragLinePrefab = line.AddComponent<FragLine>();
            statistics.FragLinePrefab.BackImage = line.AddComponent<Image>();
            statistics.FragLinePrefab.Index = Ui("Index", line).AddComponent<Text>();
            statistics.FragLinePrefab.NameText = Ui("Name", line).AddComponent<Text>();
            statistics.FragLinePrefab.FragText = Ui("Frags", line).AddComponent<Text>();
            statistics.FragLinePrefab.DeathText = Ui("Deaths", line).AddComponent<Text>();
        }

        /// <summary>
        /// Canvas/RoundEnd, shown while the round is about to restart: the player's money and level.
        /// </summary>
        private static void AddRoundEnd(GameObject canvas)
        {
            var panel = Ui("RoundEnd", canvas);
            panel.AddComponent<BaseDisplay>();
            Ui("Money", panel).AddComponent<MoneyDisplay>().MoneyText = Ui("Text", panel.transform.Find("Money").gameObject).AddComponent<Text>();
            var level = Ui("Level", panel).AddComponent<LevelDisplay>();
            level.LevelText = Ui("Level", level.gameObject).AddComponent<Text>();
            level.XpSlider = Ui("Xp", level.gameObject).AddComponent<Slider>();
            level.XpText = Ui("XpText", level.gameObject).AddComponent<Text>();
        }

        private static GameObject Ui(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
            return go;
        }
    }
}
