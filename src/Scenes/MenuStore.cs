/*
 * Adds the store to the menu. Stuff and NetworkStoreManager are reused when the scene already has
 * them, or else added to the managers object, and Stuff gets a catalogue built in code. The store
 * view gets one tab and one panel per StufCategory, and UINetworkStoreManager receives every
 * widget and row prefab through its setup objects. The default panel gains Store, case and daily
 * reward buttons. The tab and panel arrays are indexed by enum order, so the first five
 * StufCategory values must match the characters, skins, boost, case and money slots, in that
 * order.
 */
using System;
using System.Linq;
using Assets.Network.DataServer;
using TelraRio.Character;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.CharacterSelectSystem;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using static Scenes.MenuScene;

namespace Scenes
{
    /// <summary>
    /// The network store in the Menu scene: the catalogue, the money and level displays, the store with its tabs, the
    /// case button, the reward panel and the daily reward.
    /// </summary>
    public static class MenuStore
    {
        /// <summary>
        /// Catalogue, AddCharacterSelector and AddCharacterPanel index these names by CharacterType
        /// values 0 to 3, so their order decides which name each type gets.
        /// </summary>
        private static readonly string[] CharacterNames = { "Scout", "Soldier", "Heavy", "Sniper" };

        public static void AddStore(GameObject canvas, GameObject managers, UIMenu menu)
        {
            // The character selector's part of the menu may hold the store's managers already.
            (Object.FindObjectOfType<Stuff>() ?? managers.AddComponent<Stuff>()).AllStuff = Catalogue();
            // storeManager is kept because the reward panel and its prefab are set on it at the
            // end.
            var storeManager = Object.FindObjectOfType<NetworkStoreManager>() ?? managers.AddComponent<NetworkStoreManager>();
            managers.AddComponent<BoostController>();
            managers.AddComponent<NetworkStoreCursorManager>();
            managers.AddComponent<AdsController>();

            var money = Label(canvas, "Money", "0");
            // The Money label is also the Text its own MoneyDisplay writes to, and it starts at 0.
            money.gameObject.AddComponent<MoneyDisplay>().MoneyText = money;
            // The Level object groups the level label, the Xp slider and the XpText label, so they
            // move and hide together.
            var level = Ui("Level", canvas).AddComponent<LevelDisplay>();
            level.LevelText = Label(level.gameObject, "Level", "1");
            level.XpSlider = Ui("Xp", level.gameObject).AddComponent<Slider>();
            level.XpText = Label(level.gameObject, "XpText", string.Empty);

            var storeObject = Ui("Store", canvas);
            // This wait panel is a child of the store object and is separate from the menu's
            // WaitPanel. UIBase takes its transform.
            storeObject.AddComponent<UIBase>().BaseWaitPanel = Panel(storeObject, "Wait", "Please wait...", false).transform;
            var store = storeObject.AddComponent<UINetworkStoreManager>();
            // View holds the tabs, the category panels and the Buy button, and starts hidden. Only
            // the Store button on the default panel shows it.
            var view = Panel(storeObject, "View", null, false);
            // UpdateStoreState runs each time the view is opened, after it is activated, so the
            // store refreshes on every visit.
            AddButton(menu.DefaultPanel, "Store", () => { view.SetActive(true); store.UpdateStoreState(); });
            AddButton(view, "Back", () => view.SetActive(false));
            store.MoneyDisplays = new System.Collections.Generic.List<MoneyDisplay>();
            store.NormalPriceTextColor = Color.white;
            store.ExpensivePriceTextColor = Color.red;
            // The store opens on the case tab.
            store.CurrentStoreState = StufCategory.Case;
            var tabs = Ui("Tabs", view);
            // Enum.GetValues returns values in order of their underlying numbers, so tabs and
            // panels are made in enum order, and index i belongs to the i-th value.
            var categories = (StufCategory[])Enum.GetValues(typeof(StufCategory));
            // Each lambda captures its own category and passes its underlying int to
            // ChangeStorePanel. For example, a category with value 3 calls ChangeStorePanel(3).
            var buttons = categories.Select(category => new UINetworkStoreManager.ShopButtons.ButtonSetups
            {
                Button = AddButton(tabs, category.ToString(), () => store.ChangeStorePanel((int)category))
            }).ToArray();
            var panels = categories.Select(category => Panel(view, category.ToString(), null, false)).ToArray();
            // Slots 0 to 4 are read by fixed index. An enum with fewer than five values throws
            // here, and any sixth value gets a tab and a panel that no slot refers to.
            store.Buttons = new UINetworkStoreManager.ShopButtons
            {
                CharactersButton = buttons[0], SkinsButton = buttons[1], BoostButton = buttons[2], CaseButton = buttons[3], MoneyButton = buttons[4]
            };
            store.Panels = new UINetworkStoreManager.ShopPanels
            {
                CharactersPanel = panels[0], SkinsPanel = panels[1], BoostPanel = panels[2], CasePanel = panels[3], MoneyPanel = panels[4]
            };
            store.BuyButtonSetups = new UINetworkStoreManager.BuyButton { ButtonObject = AddButton(view, "Buy", () => { }) };

            // The selector built earlier for the menu is used when it exists; only otherwise is
            // one built here on the characters panel.
            if (!Object.FindObjectOfType<CharacterSelectorManager>())
            {
                AddCharacterSelector(managers, store.Panels.CharactersPanel);
            }
            // The character details and the per-character buttons go on the same Characters panel
            // as the selector's content.
            AddCharacterPanel(store, store.Panels.CharactersPanel);
            // Skin rows are SkinItem prefabs placed under Content. The default SkinItemUiStuff
            // gives them white idle and yellow selected backgrounds.
            store.SkinPanelSetup = new UINetworkStoreManager.SkinPanel
            {
                ContentPlace = Ui("Content", store.Panels.SkinsPanel).transform,
                SkinItemPrefab = SkinPrefab(),
                UiStuffForItem = new SkinItem.SkinItemUiStuff()
            };
            // The boost, money and case panels each get their own InfiniteScroll, with Prev and
            // Next buttons and a swipe area.
            store.BoostPanelSetups = new UINetworkStoreManager.BoostPanel { Scroll = Scroll(store.Panels.BoostPanel), ScrollItemPrefab = BoostPrefab() };
            // The money panel uses two row prefabs: MoneyScrollItem for coin packs, and the Ad
            // prefab completed just below for the ad entry.
            store.MoneyPanelSetups = new UINetworkStoreManager.InGameMoneyPanel
            {
                Scroll = Scroll(store.Panels.MoneyPanel),
                MoneyScrollItemPrefab = MoneyPrefab(),
                SpecificScrollItemPrefab = EngineLoop.NewPrefab("Ad")
            };
            // The Ad prefab is finished after the setup object holds it, so its RectTransform,
            // ShowAdButton and label all come from these lines.
            store.MoneyPanelSetups.SpecificScrollItemPrefab.AddComponent<RectTransform>();
            store.MoneyPanelSetups.SpecificScrollItemPrefab.AddComponent<ShowAdButton>();
            Label(store.MoneyPanelSetups.SpecificScrollItemPrefab, "Lable", "WATCH AN AD");
            AddCasePanel(store, storeObject);

            // The case button sits on the default panel next to Play, not inside the store view.
            AddCaseButton(menu.DefaultPanel);
            // The daily reward object is created at run time, so its two private settings are
            // written through Inspector before its GetReward is bound to the button.
            var daily = ScriptableObject.CreateInstance<GetRewardObject>();
            Inspector(daily, "RewardId", 0);
            Inspector(daily, "rewardType", GetRewardObject.RewardType.Timed);
            AddButton(menu.DefaultPanel, "DailyReward", daily.GetReward);

            // The reward panel is on the canvas, outside the store view, so it can show while the
            // view is hidden. Its Ok button only hides it.
            storeManager.RewardPanel = Panel(canvas, "RewardPanel", "You got", false);
            storeManager.RewardItemPlace = Ui("Items", storeManager.RewardPanel).transform;
            storeManager.RewardItemPrefab = RewardPrefab();
            AddButton(storeManager.RewardPanel, "Ok", () => storeManager.RewardPanel.SetActive(false));
        }

        /// <summary>
        /// The store's items with what only the game knows of them; the data server's catalogue fills in the rest.
        /// </summary>
        public static StuffCollection Catalogue()
        {
            // Ids are given in blocks: characters 1 to 4, skins 5 to 20, boosts 21 to 28, money 29
            // to 36 and cases 37 to 40, so no two items share an id. Skins come four per
            // character. For example, i = 6 gets id 11, the name Skin 2-3 (6 / 4 + 1 and 6 % 4 +
            // 1) and CharacterType 1.
            return new StuffCollection
            {
                PersonageStuffItems = Enumerable.Range(0, 4).Select(i => new CharacterStuffItem
                {
                    MainInfo = Info(1 + i, CharacterNames[i]),
                    CharacterType = (CharacterType)i,
                    Description = CharacterNames[i] + " of the arena"
                }).ToArray(),
                SkinStuffItems = Enumerable.Range(0, 16).Select(i => new SkinStuffItem
                {
                    MainInfo = Info(5 + i, "Skin " + (i / 4 + 1) + "-" + (i % 4 + 1)),
                    ForCharacter = (CharacterType)(i / 4)
                }).ToArray(),
                BoostStuffItems = new[]
                {
                    Boost(21, 1.5f, 1), Boost(22, 1.5f, 1), Boost(23, 1, 1.5f), Boost(24, 1, 1.5f),
                    Boost(25, 1.5f, 1.5f), Boost(26, 1.5f, 1.5f), Boost(27, 2, 1), Boost(28, 1, 2)
                },
                CaseStuffItems = new[] { "Small case", "Big case", "Boost case", "Skin case" }.Select((name, i) => new CaseStuffItem
                {
                    MainInfo = Info(37 + i, name),
                    Description = "Money, boosts, skins or a character"
                }).ToArray(),
                // Money packs are sold as in-app products only.
                MoneyStuffItems = new[] { 100, 250, 500, 1000, 2500, 5000, 10000, 25000 }.Select((coins, i) => new MoneyStuffItem
                {
                    MainInfo = Info(29 + i, coins + " coins"),
                    Description = coins + " coins",
                    IsInApp = true
                }).ToArray()
            };
        }

        /// <summary>
        /// Only id and name are set; every other StuffType field keeps its default.
        /// </summary>
        private static StuffType Info(int id, string name)
        {
            return new StuffType { id = id, name = name };
        }

        /// <summary>
        /// Every boost has the name Boost and differs from the others only by id and its two
        /// values, experience first and money second. For example, id 27 sets ExpBoost to 2 and
        /// MoneyBoost to 1.
        /// </summary>
        private static BoostStuffItem Boost(int id, float exp, float money)
        {
            return new BoostStuffItem { MainInfo = Info(id, "Boost"), ExpBoost = exp, MoneyBoost = money };
        }

        /// <summary>
        /// The character selector the store's character and skin tabs look up, when the menu has none yet.
        /// </summary>
        private static void AddCharacterSelector(GameObject managers, GameObject panel)
        {
            // A PoolManager is added only when none is found, so the scene keeps a single one.
            if (!Object.FindObjectOfType<PoolManager>())
            {
                managers.AddComponent<PoolManager>();
            }
            var selector = managers.AddComponent<CharacterSelectorManager>();
            // Stats grow with the type's value i as damage 10 + 5i, speed 10 - 2i and health 100 +
            // 25i, so type 3 gets 25, 4 and 175. Every character starts with an empty skin array.
            selector.CharactersInfos = Enumerable.Range(0, 4).Select(i => new CharacterStuff
            {
                CharacterName = CharacterNames[i],
                CharacterType = (CharacterType)i,
                Stats = new CharacterStuff.CharacterStats { Damage = 10 + 5 * i, Speed = 10 - 2 * i, Health = 100 + 25 * i },
                CharacterSkins = new SkinStuffItem[0]
            }).ToArray();
            var game = managers.AddComponent<CharacterSelectorGame>();
            game.Content = Ui("Selector", panel).GetComponent<RectTransform>();
            // In the SelectorButton prefab, Portrait is the image on the root and Outline is an
            // image on a child, and clicks go to the SelectorButton's OnClick.
            var button = EngineLoop.NewPrefab("SelectorButton");
            button.AddComponent<RectTransform>();
            game.ButtonPrefab = button.AddComponent<SelectorButton>();
            game.ButtonPrefab.Portrait = button.AddComponent<Image>();
            game.ButtonPrefab.Outline = Ui("Outline", button).AddComponent<Image>();
            button.AddComponent<Button>().onClick.AddListener(game.ButtonPrefab.OnClick);
        }

        private static void AddCharacterPanel(UINetworkStoreManager store, GameObject panel)
        {
            var price = Ui("Price", panel);
            var status = Ui("Status", panel);
            store.ChracterPanelSetup = new UINetworkStoreManager.ChracterPanel
            {
                AvaolableLevelColor = Color.white,
                NotavaolableLevelColor = Color.red,
                CharacterNameLable = Label(panel, "Name", string.Empty),
                PricePlace = price.transform,
                PriceLable = Label(price, "Text", string.Empty),
                DescriptionLable = Label(panel, "Description", string.Empty),
                StateLable = Label(panel, "State", string.Empty),
                StatusIconPlace = status.transform,
                StateImage = status.AddComponent<Image>(),
                LevelLable = Label(panel, "Level", string.Empty)
            };
            // The loop index is copied into type on each pass, because a C# for variable is
            // shared, and capturing i would give every button the value 4.
            for (int i = 0; i < CharacterNames.Length; i++)
            {
                var type = (CharacterType)i;
                AddButton(panel, CharacterNames[i], () =>
                {
                    // Instance is read at click time, so it finds whichever selector exists then.
                    // The panel update runs after ShowCharacter, so it sees the changed selection.
                    CharacterSelectorManager.Instance.ShowCharacter(type, true);
                    store.UpdateChatacterPanelUi();
                });
            }
        }

        private static void AddCasePanel(UINetworkStoreManager store, GameObject storeObject)
        {
            // The open-case panel is on the store object, outside the view, and its Ok button only
            // hides it.
            var openPanel = Panel(storeObject, "OpenCasePanel", "Case opened", false);
            var caseItem = EngineLoop.NewPrefab("Case");
            caseItem.AddComponent<RectTransform>();
            // Every part of the case row is on the prefab itself: the three labels and MainImage
            // on the root, and FxImage on an Fx child.
            var scrollItem = caseItem.AddComponent<CaseScrollItem>();
            scrollItem.Lable = Label(caseItem, "Lable", string.Empty);
            scrollItem.Description = Label(caseItem, "Description", string.Empty);
            scrollItem.Price = Label(caseItem, "Price", string.Empty);
            scrollItem.MainImage = caseItem.AddComponent<Image>();
            scrollItem.FxImage = Ui("Fx", caseItem).AddComponent<Image>();
            var dropItem = EngineLoop.NewPrefab("Item");
            dropItem.AddComponent<RectTransform>();
            var drop = dropItem.AddComponent<CaseItem>();
            drop.Logo = dropItem.AddComponent<Image>();
            drop.TitleLable = Label(dropItem, "Title", string.Empty);
            drop.Description = Label(dropItem, "Description", string.Empty);
            // Dropped items are shown under the Items child of the open-case panel, each as a copy
            // of the CaseItem prefab.
            store.CasePanelSetups = new UINetworkStoreManager.CasePanel
            {
                Icons = new UINetworkStoreManager.StuffIcons(),
                Scroll = Scroll(store.Panels.CasePanel),
                OpenButton = AddButton(store.Panels.CasePanel, "Open", () => { }),
                BuyCaseIetm = caseItem,
                CaseOpenItemPrefab = drop,
                OpenCasePpanel = openPanel.transform,
                OpenCaseItemPlace = Ui("Items", openPanel).transform
            };
            AddButton(openPanel, "Ok", () => openPanel.SetActive(false));
        }

        /// <summary>
        /// The menu's case button: the number of owned cases and money packs, or an ad offer when there are none.
        /// </summary>
        private static void AddCaseButton(GameObject panel)
        {
            var root = Ui("Case", panel);
            var button = root.AddComponent<OpenCaseButton>();
            // The Open button calls the OpenCaseButton's OnClick, and CaseButton keeps the
            // button's transform.
            button.CaseButton = AddButton(root, "Open", button.OnClick).transform;
            button.CaseCountPlace = Ui("Count", root).transform;
            // The count Text sits directly on the Count object that CaseCountPlace refers to.
            button.CaseCountLable = button.CaseCountPlace.gameObject.AddComponent<Text>();
            button.WatchAdsImage = Ui("WatchAd", root).AddComponent<Image>();
            Label(button.WatchAdsImage.gameObject, "Text", "Watch an ad for a case");
        }

        /// <summary>
        /// The Prev and Next buttons are siblings of the scroll on the panel, not its children, so
        /// they stay out of its Content. Prev calls Nextitem(false) and Next calls Nextitem(true).
        /// </summary>
        private static InfiniteScroll Scroll(GameObject panel)
        {
            var scroll = Ui("Scroll", panel).AddComponent<InfiniteScroll>();
            scroll.content = Ui("Content", scroll.gameObject).GetComponent<RectTransform>();
            AddButton(panel, "Prev", () => scroll.Nextitem(false));
            AddButton(panel, "Next", () => scroll.Nextitem(true));
            MenuSelector.AddSwipeArea(panel, scroll);
            return scroll;
        }

        private static GameObject SkinPrefab()
        {
            var skin = EngineLoop.NewPrefab("Skin");
            skin.AddComponent<RectTransform>();
            var item = skin.AddComponent<SkinItem>();
            item.Background = skin.AddComponent<Image>();
            skin.AddComponent<Button>();
            item.NameText = Label(skin, "Name", string.Empty);
            item.PriceText = Label(skin, "Price", string.Empty);
            // EquippedMark is the whole Equipped label object, so SkinItem.UpdateItem shows or
            // hides the label as a unit.
            item.EquippedMark = Label(skin, "Equipped", "equipped").gameObject;
            return skin;
        }

        private static UIBoostScrollItem BoostPrefab()
        {
            var boost = EngineLoop.NewPrefab("Boost");
            boost.AddComponent<RectTransform>();
            var item = boost.AddComponent<UIBoostScrollItem>();
            item.Icon = boost.AddComponent<Image>();
            item.FxImage = Ui("Fx", boost).AddComponent<Image>();
            item.TitleLable = Label(boost, "Title", string.Empty);
            item.Description = Label(boost, "Description", string.Empty);
            item.TimeLable = Label(boost, "Time", string.Empty);
            item.TimerLable = Label(boost, "Timer", string.Empty);
            // The price text is a child of PricePlace, so hiding the place also hides the price.
            item.PricePlace = Ui("Price", boost).transform;
            item.PriceLabele = Label(item.PricePlace.gameObject, "Text", string.Empty);
            // The cursor is a child object whose Mark is a NEW label.
            item.Cursor = Ui("Cursor", boost).AddComponent<NetworkStoreCursor>();
            item.Cursor.Mark = Label(item.Cursor.gameObject, "New", "NEW").gameObject;
            return item;
        }

        private static MoneyScrollItem MoneyPrefab()
        {
            // Money pack rows carry only three labels and no image.
            var money = EngineLoop.NewPrefab("Money");
            money.AddComponent<RectTransform>();
            var item = money.AddComponent<MoneyScrollItem>();
            item.Lable = Label(money, "Lable", string.Empty);
            item.Description = Label(money, "Description", string.Empty);
            item.Price = Label(money, "Price", string.Empty);
            return item;
        }

        private static UIRewardItem RewardPrefab()
        {
            var reward = EngineLoop.NewPrefab("Reward");
            reward.AddComponent<RectTransform>();
            var item = reward.AddComponent<UIRewardItem>();
            item.Icon = reward.AddComponent<Image>();
            item.RewardName = Label(reward, "Name", string.Empty);
            item.RewardDescription = Label(reward, "About", string.Empty);
            item.Description = Label(reward, "Description", string.Empty);
            // Count is a child of the Description label. Money and Exp each sit under their own
            // holder inside MoneyAndExpPlace, so each part can be shown or hidden as a group.
            item.Count = Label(item.Description.gameObject, "Count", string.Empty);
            item.MoneyAndExpPlace = Ui("MoneyAndExp", reward).transform;
            item.MoneyPlace = Ui("Money", item.MoneyAndExpPlace.gameObject).transform;
            item.Money = Label(item.MoneyPlace.gameObject, "Text", string.Empty);
            item.ExpPlace = Ui("Exp", item.MoneyAndExpPlace.gameObject).transform;
            item.Exp = Label(item.ExpPlace.gameObject, "Text", string.Empty);
            return item;
        }

        // An inspector value the class keeps private.
        private static void Inspector(object target, string field, object value)
        {
            // GetField with these flags looks only at instance fields that are not public, on the
            // target's runtime type.
            target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);
        }
    }
}
