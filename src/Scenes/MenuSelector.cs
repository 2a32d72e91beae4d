using TelraRio.Character;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.CharacterSelectSystem;
using TelraRio.Network.Shooting;
using TelraRio.Weapon;
using UnityEngine;
using UnityEngine.UI;
using static Scenes.MenuScene;

namespace Scenes
{
    /// <summary>
    /// The Menu scene's character selection: the selector with one button per character, the info panel, and the
    /// character model with its weapon; the catalogue and the owned items it reads come with the store.
    /// </summary>
    public static class MenuSelector
    {
        public static void Build(GameObject canvas, GameObject managers, UIMenu menu)
        {
            if (!Object.FindObjectOfType<PoolManager>())
            {
                managers.AddComponent<PoolManager>();
            }
            var panel = Ui("CharacterPanel", canvas);
            panel.SetActive(false);
            AddButton(menu.DefaultPanel, "Characters", () => { menu.DefaultPanel.SetActive(false); panel.SetActive(true); });
            AddButton(panel, "Back", () => { panel.SetActive(false); menu.ShowDefault(); });
            AddSelector<CharacterSelectorManager>(panel, CharacterModel());
        }

        /// <summary>
        /// The selector with its views in the panel: one button per character, the info panel, Prev, Next, Skin and Select.
        /// The selector itself stays active while its views are hidden: the manager takes it in Start.
        /// </summary>
        public static T AddSelector<T>(GameObject panel, GameObject model) where T : CharacterSelectorManager
        {
            var selectorObject = new GameObject("CharacterSelector");
            var selector = selectorObject.AddComponent<CharacterSelectorGame>();
            selector.Content = (RectTransform)Ui("Characters", panel).transform;
            selector.ButtonPrefab = SelectorButtonPrefab();
            selector.CharacterInfoPanel = InfoPanel(panel);

            var manager = selectorObject.AddComponent<T>();
            manager.CharactersInfos = new[]
            {
                Character(CharacterType.Scout, model, 4, 4, 9),
                Character(CharacterType.Soldier, model, 6, 6, 6),
                Character(CharacterType.Heavy, model, 9, 7, 3),
                Character(CharacterType.Sniper, model, 4, 9, 5)
            };
            AddButton(panel, "Prev", manager.PrevCharacter);
            AddButton(panel, "Next", manager.NextCharacter);
            AddButton(panel, "Skin", manager.ChangeSkinButton);
            AddButton(panel, "Select", manager.SelectCurrentCharacter);
            return manager;
        }

        /// <summary>
        /// A screen-wide area that hands its presses to a ScrollConroll over the scroll: a swipe, or a tap on its Left or
        /// Right edge, steps the scroll.
        /// </summary>
        public static ScrollConroll AddSwipeArea(GameObject parent, InfiniteScroll scroll)
        {
            var control = scroll.gameObject.AddComponent<ScrollConroll>();
            control.Scroll = scroll;
            var area = Ui("Swipe", parent);
            area.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);
            area.AddComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            area.AddComponent<PointerEventRerouter>().EventReciever = control;
            Ui("Left", area).transform.position = new Vector3(100, Screen.height / 2, 0);
            Ui("Right", area).transform.position = new Vector3(Screen.width - 100, Screen.height / 2, 0);
            return control;
        }

        private static CharacterStuff Character(CharacterType type, GameObject model, int health, int damage, int speed)
        {
            return new CharacterStuff
            {
                CharacterName = type.ToString(),
                CharacterType = type,
                CharacterPortrait = new Sprite { name = type.ToString() },
                CharacterModel = model,
                MainWeapon = model ? model.GetComponentInChildren<RangedWeapon>() : null,
                Stats = new CharacterStuff.CharacterStats { Health = health, Damage = damage, Speed = speed },
                CharacterSkins = new SkinStuffItem[0]
            };
        }

        private static SelectorButton SelectorButtonPrefab()
        {
            var prefab = EngineLoop.NewPrefab("Character");
            prefab.AddComponent<RectTransform>();
            var button = prefab.AddComponent<SelectorButton>();
            button.Outline = Ui("Outline", prefab).AddComponent<Image>();
            button.Portrait = Ui("Portrait", prefab).AddComponent<Image>();
            prefab.AddComponent<Button>().onClick.AddPersistentListener(button.OnClick);
            return button;
        }

        private static InfoPanel InfoPanel(GameObject parent)
        {
            var info = Ui("Info", parent).AddComponent<InfoPanel>();
            info.PanelName = Ui("Name", info.gameObject).AddComponent<Text>();
            info.PortraitImage = Ui("Portrait", info.gameObject).AddComponent<Image>();
            info.PanelContent = (RectTransform)Ui("Fields", info.gameObject).transform;
            var field = EngineLoop.NewPrefab("Field");
            field.AddComponent<RectTransform>();
            info.InfoFieldPrefab = field.AddComponent<InfoField>();
            info.InfoFieldPrefab.NameText = Ui("Name", field).AddComponent<Text>();
            info.InfoFieldPrefab.FieldSlider = Ui("Value", field).AddComponent<Slider>();
            return info;
        }

        /// <summary>
        /// The shown model: dragging turns it; a press on its weapon shows the weapon's stats.
        /// </summary>
        private static GameObject CharacterModel()
        {
            var model = new GameObject("CharacterModel");
            model.AddComponent<BoxCollider>();
            model.AddComponent<Rigidbody>().useGravity = false;
            model.AddComponent<DragableObject>();
            var holder = new GameObject("Weapon");
            holder.transform.SetParent(model.transform, false);
            holder.AddComponent<BoxCollider>();
            holder.AddComponent<InteractableInfoObject>();
            var rifle = new GameObject("Rifle");
            rifle.transform.SetParent(holder.transform, false);
            var weapon = rifle.AddComponent<RangedWeapon>();
            weapon.Name = "Rifle";
            weapon.image = new Sprite { name = "Rifle" };
            weapon.Damage = 25f;
            weapon.AttackDelay = 0.2f;
            weapon.AmmoCartridgeCapacity = 30;
            return model;
        }
    }
}
