/*
 * Runs a five-tab store screen (characters, skins, boosts, cases and money) and keeps the player's
 * money and level displays in sync with it. The outer component is a singleton that is looked up
 * lazily. Init maps each StufCategory to a tab button and a panel object, and hands every nested
 * panel the same BuyButton and wait panel. ChangeStorePanel switches the active tab and calls
 * UpdateUI, which refreshes only the panel for CurrentStoreState. Because every panel rebinds that
 * one shared button when it refreshes, the most recently refreshed panel decides what a click
 * does. Purchases and case or money openings go through NetworkStoreManager and show the wait
 * panel until their callbacks return.
 */
using Assets.Network.DataServer;
using TelraRio;
using TelraRio.Character;
using TelraRio.Character.Stats;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.CharacterSelectSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UITemplate;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UINetworkStoreManager : MonoBehaviour
{
	/// <summary>
	/// Set either by Init or by the Singletone getter's scene search.
	/// </summary>
	private static UINetworkStoreManager singletone;

	public List<LevelDisplay> LevelDisplays = new List<LevelDisplay>();

	public Color NormalPriceTextColor;

	public Color ExpensivePriceTextColor;

	public BuyButton BuyButtonSetups;

	public BoostPanel BoostPanelSetups;

	public SkinPanel SkinPanelSetup;

	public InGameMoneyPanel MoneyPanelSetups;

	public ShopButtons Buttons;

	public ShopPanels Panels;

	public ChracterPanel ChracterPanelSetup;

	public CasePanel CasePanelSetups;

	public List<MoneyDisplay> MoneyDisplays;

	/// <summary>
	/// On first access it searches the scene and calls Init on the instance it finds, so callers
	/// get wired panels even before Start has run. If no instance exists it returns null, and later
	/// accesses search again.
	/// </summary>
	public static UINetworkStoreManager Singletone
	{
		get
		{
			if (null == singletone)
			{
				singletone = FindObjectOfType<UINetworkStoreManager>();
				if (null != singletone)
				{
					singletone.Init();
				}
			}
			return singletone;
		}
	}

	/// <summary>
	/// Each panel receives this in Init and shows it while a network call is pending.
	/// </summary>
	public Transform WaitPanel
	{
		get
		{
			return UIBase.Instance.BaseWaitPanel;
		}
	}

	/// <summary>
	/// The active tab. Its inspector value is the tab shown first, because Init passes it to
	/// Buttons and Panels. Any value other than the five registered categories makes their
	/// dictionary lookups throw KeyNotFoundException.
	/// </summary>
	public StufCategory CurrentStoreState;

	private bool init;

	/// <summary>
	/// Invoked once after the next ChangeStorePanel, then cleared.
	/// </summary>
	private Action postChangePanelAction;

	/// <summary>
	/// With an instance present, this uses its cached display lists. Otherwise it updates whatever
	/// MoneyDisplay and LevelDisplay components the scene search finds, without caching them.
	/// </summary>
	public static void UpdateLevelAndMoneyDisplays()
	{
		if (null != Singletone)
		{
			singletone.UpdateMoneyDisplay();
			singletone.UpdateLevelDisplay();
			return;
		}
		UpdateMoneyDisplay(FindObjectsOfType<MoneyDisplay>());
		UpdateLevelDisplay(FindObjectsOfType<LevelDisplay>());
	}

	/// <summary>
	/// Safe to call repeatedly; it returns early only when the init flag is set and a singleton is
	/// recorded. OnEnable, Start, UpdateStoreState and the Singletone getter can all reach it.
	/// </summary>
	public void Init()
	{
		if (init && singletone != null)
		{
			return;
		}
		// Assigned first so that any Singletone access during the rest of Init returns this
		// instance instead of searching the scene and calling Init again.
		singletone = this;
		// Buttons and Panels build their category maps here; ChangeStorePanel and UpdateUI depend
		// on those maps.
		Buttons.Init(CurrentStoreState);
		Panels.Init(CurrentStoreState);
		// All five panels get the same BuyButton, so there is one physical buy button for the
		// whole store.
		BoostPanelSetups.Init(BuyButtonSetups, WaitPanel);
		SkinPanelSetup.Init(BuyButtonSetups, WaitPanel);
		CasePanelSetups.Init(BuyButtonSetups, WaitPanel);
		ChracterPanelSetup.Init(BuyButtonSetups, WaitPanel);
		// Besides storing the button, the money panel builds its scroll here and starts opening
		// the first money item the client already owns.
		MoneyPanelSetups.Init(BuyButtonSetups, WaitPanel);
		UpdateLevelDisplay();
		UpdateMoneyDisplay();
		// Set only after every panel is wired, so a failure partway through leaves Init able to
		// run again.
		init = true;
	}

	private void Start()
	{
		Init();
	}

	/// <summary>
	/// Takes an int so inspector button events can pass a tab number. The number is cast to
	/// StufCategory directly.
	/// </summary>
	public void ChangeStorePanel(int storeState)
	{
		ChangeStorePanel((StufCategory)storeState);
	}

	public void ChangeStorePanel(StufCategory storeState)
	{
		// The state is set before Buttons, Panels and UpdateUI run, because all three read
		// CurrentStoreState.
		CurrentStoreState = storeState;
		Buttons.Update(CurrentStoreState);
		Panels.Update(CurrentStoreState);
		if (storeState == StufCategory.Character)
		{
			// The first queued Character cursor picks which character to preview. If that cursor
			// points at the character already shown, it is dropped and the next one, if any, is used.
			if (NetworkStoreCursorManager.Singletone.ShowedCursors.ContainsKey(StufCategory.Character))
			{
				// Takes the first key of the queued Character cursors as the candidate to preview.
				var currentId = NetworkStoreCursorManager.Singletone.ShowedCursors[StufCategory.Character].Keys.First();
				if(Stuff.Singletone.AllStuff.GetItemById<CharacterStuffItem>(currentId).CharacterType == CharacterSelectorManager.Instance.CurrentCharacterType)
				{
					NetworkStoreCursorManager.Singletone.RemoveItem(currentId);
					// Checked again because the removal can leave no Character cursor. In that
					// case currentId keeps the removed id, so the current character is shown again
					// and its id is passed to RemoveItem a second time.
					if (NetworkStoreCursorManager.Singletone.ShowedCursors.ContainsKey(StufCategory.Character))
						currentId = NetworkStoreCursorManager.Singletone.ShowedCursors[StufCategory.Character].Keys.First();
				}
				CharacterSelectorManager.Instance.ShowCharacter(Stuff.Singletone.AllStuff.GetItemById<CharacterStuffItem>(currentId).CharacterType, true);
				// Removed after showing, so the same cursor is not used again on the next switch
				// to this tab.
				NetworkStoreCursorManager.Singletone.RemoveItem(currentId);
			}
		}
		UpdateUI();
		// The action runs after UpdateUI, so it sees the new tab fully refreshed. It is cleared so
		// it fires only once.
		if (postChangePanelAction != null)
		{
			postChangePanelAction();
			postChangePanelAction = null;
		}
	}

	/// <summary>
	/// Refreshes only the active tab's content. For Boost and Case it just rebinds the buy button;
	/// their scrolls are rebuilt in UpdateStoreState. The money and level displays are refreshed
	/// every time.
	/// </summary>
	public void UpdateUI()
	{
		switch (CurrentStoreState)
		{
			case StufCategory.Character:
				ChracterPanelSetup.UpdatePanel(CharacterSelectorManager.Instance.CurrentCharacterType);
				break;
			case StufCategory.Skin:
				// The skin panel takes the CharacterStuff entry that TypeToStuff maps from the
				// character currently shown.
				SkinPanelSetup.UpdatePanel(CharacterSelectorManager.Instance.TypeToStuff[CharacterSelectorManager.Instance.CurrentCharacterType]);
				break;
			case StufCategory.Money:
				MoneyPanelSetups.UpdatePanel();
				break;
			case StufCategory.Boost:
				BoostPanelSetups.UpdateBuyButton();
				break;
			case StufCategory.Case:
				CasePanelSetups.UpddteBuyButtont();
				break;
		}
		UpdateLevelDisplay();
		UpdateMoneyDisplay();
	}

	/// <summary>
	/// Full refresh: Init (a no-op after the first run), the active tab, then the case and boost
	/// scrolls whatever the active tab is, then money.
	/// </summary>
	public void UpdateStoreState()
	{
		Init();
		UpdateUI();
		CasePanelSetups.UpdatePanel();
		BoostPanelSetups.UpdatePanel();
		UpdateMoneyDisplay();
	}

	/// <summary>
	/// Adds every MoneyDisplay the scene search returns to the cached list. Unity's
	/// FindObjectsOfType skips inactive objects, so displays that were cached earlier and have
	/// since been deactivated still stay in the list.
	/// </summary>
	public void UpdateMoneyDisplay()
	{
		foreach (MoneyDisplay moneyDisplay in FindObjectsOfType<MoneyDisplay>())
		{
			if (!MoneyDisplays.Contains(moneyDisplay))
			{
				MoneyDisplays.Add(moneyDisplay);
			}
		}
		for (int i = 0; i < MoneyDisplays.Count; i++)
		{
			// Unity's null comparison is also true for destroyed components, so this drops
			// displays whose objects have been destroyed.
			if (null == MoneyDisplays[i])
			{
				MoneyDisplays.RemoveAt(i);
			}
		}
		UpdateMoneyDisplay(MoneyDisplays.ToArray());
	}

	public static void UpdateMoneyDisplay(MoneyDisplay moneyDisplay)
	{
		UpdateMoneyDisplay(new MoneyDisplay[1]
		{
			moneyDisplay
		});
	}

	/// <summary>
	/// Null entries are skipped. Each remaining display shows NetworkStoreManager.Instance.Money as
	/// formatted by TextUtils.FormatPrice.
	/// </summary>
	public static void UpdateMoneyDisplay(MoneyDisplay[] moneyDisplays)
	{
		foreach (MoneyDisplay moneyDisplay in moneyDisplays)
		{
			if (null != moneyDisplay)
			{
				moneyDisplay.MoneyText.text = TextUtils.FormatPrice(NetworkStoreManager.Instance.Money);
			}
		}
	}

	public void UpdateSkinPanelUI()
	{
		SkinPanelSetup.UpdatePanel(CharacterSelectorManager.Instance.TypeToStuff[CharacterSelectorManager.Instance.CurrentCharacterType]);
	}

	public void UpdateChatacterPanelUi()
	{
		ChracterPanelSetup.UpdatePanel(CharacterSelectorManager.Instance.CurrentCharacterType);
	}

	/// <summary>
	/// Same collect-then-prune pattern as UpdateMoneyDisplay, for the level bars.
	/// </summary>
	public void UpdateLevelDisplay()
	{
		foreach (LevelDisplay levelDisplay in FindObjectsOfType<LevelDisplay>())
		{
			if (!LevelDisplays.Contains(levelDisplay))
			{
				LevelDisplays.Add(levelDisplay);
			}
		}
		// Walks backwards so that RemoveAt never shifts an entry that has not been visited yet.
		for (int i = LevelDisplays.Count - 1; i >= 0; i--)
		{
			if (LevelDisplays[i] == null)
			{
				LevelDisplays.RemoveAt(i);
			}
		}
		UpdateLevelDisplay(LevelDisplays.ToArray());
	}

	public static void UpdateLevelDisplay(LevelDisplay levelDisplay)
	{
		UpdateLevelDisplay(new LevelDisplay[1]
		{
			levelDisplay
		});
	}

	/// <summary>
	/// Reads the level and experience values once and pushes them to every display. The label shows
	/// current over next, so 250 and 1000 give "250 / 1000".
	/// </summary>
	public static void UpdateLevelDisplay(LevelDisplay[] levelDisplays)
	{
		int currentLevel = 1;
		int nextLevelXp = 0;
		int currentXp = 0;
		// The three locals go in by ref with the defaults 1, 0 and 0, and the call fills them
		// while returning the fraction used for the bar.
		float normalizedXp = NetworkStoreManager.Instance.GetNormalizeXpToNextLevel(ref nextLevelXp, ref currentXp, ref currentLevel);
		foreach (LevelDisplay levelDisplay in levelDisplays)
		{
			levelDisplay.UpdateDisplay(currentLevel, normalizedXp, currentXp + " / " + nextLevelXp);
		}
	}

	/// <summary>
	/// Only the Boost and Money panels get per-frame ticks, and only while their tab is active.
	/// Both use the tick to re-evaluate the buy button, for boost timers and ad readiness.
	/// </summary>
	private void Update()
	{
		switch (CurrentStoreState)
		{
			case StufCategory.Boost:
				BoostPanelSetups.Update(Time.deltaTime);
				break;
			case StufCategory.Money:
				MoneyPanelSetups.Update(Time.deltaTime);
				break;
		}
	}

	/// <summary>
	/// OnEnable runs before Start, so UpdateStoreState inits the panels before updating them.
	/// </summary>
	private void OnEnable()
	{
		UpdateStoreState();
		UpdateUI();
	}

	/// <summary>
	/// Base for the tab panels. It stores the shared button and wait panel passed to Init, and its
	/// Update hook does nothing unless a panel overrides it.
	/// </summary>
	public class ShopPanel
	{
		protected Transform waitPanel;

		protected BuyButton buyButton;

		public virtual void Update(float deltaTime)
		{
		}

		public virtual void Init(BuyButton bButton, Transform waitingPanel)
		{
			waitPanel = waitingPanel;
			buyButton = bButton;
		}
	}

	/// <summary>
	/// The one buy button every panel shares. It has a buy sprite pair and a select sprite pair;
	/// each setter picks the normal sprite, the pressed sprite and whether the button is
	/// interactable.
	/// </summary>
	[Serializable]
	public class BuyButton
	{
		public Button ButtonObject;

		public Sprite BuySpriteOn;

		public Sprite BuySpriteOff;

		public Sprite SelectSpriteOn;

		public Sprite SelectSpriteOff;

		public void SetBuySprites(bool isBlock)
		{
			if (null == ButtonObject)
			{
				return;
			}
			ButtonObject.image.sprite = BuySpriteOn;
			// SpriteState is a struct, so it is copied, changed and assigned back. Setting the
			// pressed sprite through the property directly would not compile.
			SpriteState spriteState = ButtonObject.spriteState;
			spriteState.pressedSprite = BuySpriteOff;
			ButtonObject.spriteState = spriteState;
			ButtonObject.interactable = !isBlock;
		}

		public void SetSelectedSperite(bool isBlock)
		{
			if (null == ButtonObject)
			{
				return;
			}
			ButtonObject.image.sprite = SelectSpriteOn;
			SpriteState spriteState = ButtonObject.spriteState;
			spriteState.pressedSprite = SelectSpriteOff;
			ButtonObject.spriteState = spriteState;
			ButtonObject.interactable = !isBlock;
		}

		/// <summary>
		/// Clearing the listeners first means that only the most recently bound panel action runs
		/// on click.
		/// </summary>
		public void UpdateListener(UnityAction clickedAction)
		{
			if (null == ButtonObject)
			{
				return;
			}
			ButtonObject.onClick.RemoveAllListeners();
			ButtonObject.onClick.AddListener(clickedAction);
		}

		/// <summary>
		/// isBuy chooses the buy or select sprite pair, and isBlock turns the button off in either
		/// case.
		/// </summary>
		public void UpdateButton(bool isBuy, bool isBlock)
		{
			if (isBuy)
			{
				SetBuySprites(isBlock);
			}
			else
			{
				SetSelectedSperite(isBlock);
			}
		}

		public void ActivateDeactivate(bool isActiv)
		{
			ButtonObject.gameObject.SetActive(isActiv);
		}
	}

	/// <summary>
	/// Maps each category to its panel object. Update hides them all and then shows the requested
	/// one, so one panel is visible after each call.
	/// </summary>
	[Serializable]
	public class ShopPanels
	{
		public GameObject CharactersPanel;

		public GameObject SkinsPanel;

		public GameObject BoostPanel;

		public GameObject CasePanel;

		public GameObject MoneyPanel;

		private Dictionary<StufCategory, GameObject> panels = new Dictionary<StufCategory, GameObject>();

		public void Init(StufCategory storeState)
		{
			// Cleared first so that a second Init rebuilds the map instead of throwing on
			// duplicate keys.
			panels.Clear();
			panels.Add(StufCategory.Character, CharactersPanel);
			panels.Add(StufCategory.Skin, SkinsPanel);
			panels.Add(StufCategory.Boost, BoostPanel);
			panels.Add(StufCategory.Case, CasePanel);
			panels.Add(StufCategory.Money, MoneyPanel);
			Update(storeState);
		}

		public void Update(StufCategory storeState)
		{
			foreach (KeyValuePair<StufCategory, GameObject> panel in panels)
			{
				panel.Value.SetActive(false);
			}
			panels[storeState].SetActive(true);
		}
	}

	/// <summary>
	/// A scroll of money packs followed by one extra item that carries a ShowAdButton. The
	/// component found on the centre item decides whether the buy button purchases a pack or plays
	/// an ad.
	/// </summary>
	[Serializable]
	public class InGameMoneyPanel : ShopPanel
	{
		public MoneyScrollItem MoneyScrollItemPrefab;

		public GameObject SpecificScrollItemPrefab;

		public InfiniteScroll Scroll;

		public event Action OnUpdatePanel;

		public override void Update(float deltaTime)
		{
			UpdateBuyButton();
		}

		/// <summary>
		/// Rebinds the shared button to Buy. It is blocked only when the centre item is a money
		/// pack whose price is above the player's money. The ad item has no MoneyScrollItem, so it
		/// is never blocked here. OnUpdatePanel then notifies every created pack.
		/// </summary>
		public void UpdatePanel()
		{
			buyButton.UpdateListener(Buy);
			MoneyScrollItem centerItem = Scroll.GetCenterItem().GetComponent<MoneyScrollItem>();
			bool isBlockForPlayerMony = null != centerItem && NetworkStoreManager.Instance.Money < Scroll.GetCenterItem().GetComponent<MoneyScrollItem>().CurrentItem.Price;
			buyButton.UpdateButton(true, isBlockForPlayerMony);
			OnUpdatePanel?.Invoke();
		}

		/// <summary>
		/// Runs every frame while the Money tab is active. An ad item stays blocked until both the
		/// item and AdsController report that a reward is ready. A money pack leaves the button
		/// enabled here, because its price is not checked.
		/// </summary>
		public void UpdateBuyButton()
		{
			ShowAdButton centerItem = Scroll.GetCenterItem().GetComponent<ShowAdButton>();
			if (null != centerItem)
			{
				buyButton.UpdateButton(true, !centerItem.IsReady() || !AdsController.Instance.IsRewardReady());
			}
			else
			{
				buyButton.UpdateButton(true, false);
			}
		}

		public override void Init(BuyButton bButton, Transform waitingPanel)
		{
			base.Init(bButton, waitingPanel);
			InitScroll();
			// Runs after the scroll is built, so money items owned from an earlier session are
			// opened as soon as the panel is wired.
			OpenRemainingItems();
		}

		/// <summary>
		/// Opens the first money item in the local inventory. Open's callback calls this method
		/// again after player data has been refreshed, so items keep being opened for as long as
		/// the refreshed inventory still lists one.
		/// </summary>
		public void OpenRemainingItems()
		{
			if (0 < Stuff.Singletone.LockalStuffOnClient.MoneyStuffItems.Length)
			{
				Open(Stuff.Singletone.LockalStuffOnClient.MoneyStuffItems[0].Id);
			}
		}

		/// <summary>
		/// Opens the pack at the scroll centre. It shows the wait panel itself, while the
		/// OpenRemainingItems path does not; both paths hide it when the callback runs.
		/// </summary>
		public void Open()
		{
			int id = Scroll.GetCenterItem().GetComponent<MoneyScrollItem>().CurrentItem.Id;
			waitPanel.gameObject.SetActive(true);
			Open(id);
		}

		/// <summary>
		/// The response is handled through MainThreadExecuter and then UpdatePlayerData, so the
		/// wait panel is hidden, rewards are shown and the next item is opened only once player
		/// data is fresh. Rewards are shown by the manager's case panel, which owns the reward
		/// popup.
		/// </summary>
		private void Open(int id)
		{
			NetworkStoreManager.Instance.OpenItem(id, delegate(OpenCaseResponse response)
			{
				MainThreadExecuter.Instance.Run(delegate
				{
					NetworkStoreManager.Instance.UpdatePlayerData(delegate
					{
						waitPanel.gameObject.SetActive(false);
						if (response.IsOk)
						{
							UINetworkStoreManager.Singletone.CasePanelSetups.ShowOpenPanel(response.data);
						}
						OpenRemainingItems();
					});
				});
			});
		}

		/// <summary>
		/// A money pack goes through BuyItem and is opened right after a successful purchase. For
		/// the ad item, the wait panel is hidden on the main thread once the ad callback fires,
		/// whatever its result.
		/// </summary>
		public void Buy()
		{
			MoneyScrollItem centerItem = Scroll.GetCenterItem().GetComponent<MoneyScrollItem>();
			ShowAdButton centerAdButton = Scroll.GetCenterItem().GetComponent<ShowAdButton>();
			if (null != centerItem)
			{
				int id = centerItem.CurrentItem.Id;
				bool isInApp = centerItem.CurrentItem.IsInApp;
				waitPanel.gameObject.SetActive(true);
				NetworkStoreManager.Instance.BuyItem(id, isInApp, delegate(bool isRespos)
				{
					waitPanel.gameObject.SetActive(false);
					if (isRespos)
					{
						Open();
					}
				}, false, 1);
			}
			else if (null != centerAdButton)
			{
				waitPanel.gameObject.SetActive(true);
				centerAdButton.ShowAd(delegate(bool data)
				{
					MainThreadExecuter.Instance.Run(delegate
					{
						waitPanel.gameObject.SetActive(false);
					});
				});
			}
		}

		/// <summary>
		/// Store items are added in reverse order and the special prefab goes last. For example,
		/// items A, B and C give the content C, B, A, then the special item.
		/// </summary>
		private void InitScroll()
		{
			List<GameObject> list = new List<GameObject>();
			MoneyStuffItem[] itemsForStoreView = Stuff.Singletone.GetItemsForStoreView<MoneyStuffItem>();
			for (int i = itemsForStoreView.Length - 1; i >= 0; i--)
			{
				list.Add(CreateItem(itemsForStoreView[i]));
			}
			list.Add(UnityEngine.Object.Instantiate(SpecificScrollItemPrefab));
			Scroll.UpdateContent(list.ToArray());
		}

		private GameObject CreateItem(MoneyStuffItem stuffItem)
		{
			MoneyScrollItem moneyScrollItem = UnityEngine.Object.Instantiate(MoneyScrollItemPrefab.gameObject).GetComponent<MoneyScrollItem>();
			moneyScrollItem.Init(stuffItem);
			// Unsubscribing first keeps the handler registered no more than once for each item.
			OnUpdatePanel -= moneyScrollItem.OnPanelUpdate;
			OnUpdatePanel += moneyScrollItem.OnPanelUpdate;
			return moneyScrollItem.gameObject;
		}
	}

	/// <summary>
	/// Describes the character currently shown by CharacterSelectorManager and binds the buy button
	/// to buy it or select it.
	/// </summary>
	[Serializable]
	public class ChracterPanel : ShopPanel
	{
		public Color AvaolableLevelColor;

		public Color NotavaolableLevelColor;

		public Text CharacterNameLable;

		public Text PriceLable;

		public Text DescriptionLable;

		public Text StateLable;

		public Transform PricePlace;

		public Image StateImage;

		public Transform StatusIconPlace;

		public Text LevelLable;

		public Sprite LockSprite;

		public Sprite UnlockSprite;

		/// <summary>
		/// The flags come from the local inventory, StatsProfile and NetworkStoreManager. For
		/// example, a required exp of 500 against an account exp of 300 means the level is not
		/// reached, so the level label uses NotavaolableLevelColor.
		/// </summary>
		public void UpdatePanel(CharacterType characterType)
		{
			CharacterStuffItem characterItem = Stuff.Singletone.AllStuff.GetPersonageByType(characterType);
			bool isOwned = Stuff.Singletone.LockalStuffOnClient.Exist(characterItem.Id);
			bool isSelected = characterItem.Id == StatsProfile.CharacterItemId;
			bool isLevelReached = characterItem.MainInfo.exp <= NetworkStoreManager.Instance.AccountXp;
			bool isExpensive = characterItem.MainInfo.cost > NetworkStoreManager.Instance.Money;
			if (null != CharacterNameLable)
			{
				CharacterNameLable.text = characterItem.MainInfo.name.ToUpper();
			}
			if (null != PriceLable)
			{
				PriceLable.text = characterItem.PriceString;
				PriceLable.color = ((!isExpensive) ? UINetworkStoreManager.Singletone.NormalPriceTextColor : UINetworkStoreManager.Singletone.ExpensivePriceTextColor);
			}
			if (null != DescriptionLable)
			{
				DescriptionLable.text = characterItem.Description;
			}
			if (null != StateImage)
			{
				// Selected shows the unlock sprite and an unmet level shows the lock sprite. In
				// any other case the sprite is left as it was. The icon is visible only when the
				// character is selected, or when it is locked and not owned.
				if (isSelected)
				{
					StateImage.sprite = UnlockSprite;
				}
				else if (!isLevelReached)
				{
					StateImage.sprite = LockSprite;
				}
				StatusIconPlace.gameObject.SetActive(isSelected || (!isLevelReached && !isOwned));
			}
			if (null != StateLable)
			{
				StateLable.text = (isSelected ? "Is selected" : (Stuff.Singletone.LockalStuffOnClient.Exist(characterItem.Id) ? "Available" : "Not purchased"));
			}
			if (null != PricePlace)
			{
				// The price and the required level are hidden once the character is owned.
				PricePlace.gameObject.SetActive(!isOwned);
			}
			if (null != LevelLable)
			{
				LevelLable.gameObject.SetActive(!isOwned);
				LevelLable.text = "Level " + NetworkStoreManager.Instance.GetLevelValue(characterItem.MainInfo.exp);
				LevelLable.color = (isLevelReached ? AvaolableLevelColor : NotavaolableLevelColor);
			}
			UpdateBuyButton();
		}

		/// <summary>
		/// Owned characters are selected and others are bought. The button is repainted right away,
		/// before any purchase callback returns.
		/// </summary>
		public void BuyOrChange()
		{
			if (Stuff.Singletone.LockalStuffOnClient.PersonageExist(CharacterSelectorManager.Instance.CurrentCharacterType))
			{
				Change();
			}
			else
			{
				Buy();
			}
			UpdateBuyButton();
		}

		/// <summary>
		/// On a successful purchase, Change selects the new character and repaints the panel. The
		/// wait panel is hidden on both outcomes.
		/// </summary>
		public void Buy()
		{
			waitPanel.gameObject.SetActive(true);
			CharacterStuffItem characterItem = Stuff.Singletone.AllStuff.GetPersonageByType(CharacterSelectorManager.Instance.CurrentCharacterType);
			int id = characterItem.MainInfo.id;
			bool isInApp = characterItem.IsInApp;
			NetworkStoreManager.Instance.BuyItem(id, isInApp, delegate(bool isRespos)
			{
				UpdateBuyButton();
				if (isRespos)
				{
					Change();
				}
				waitPanel.gameObject.SetActive(false);
			}, true, 1);
		}

		public void Change()
		{
			// Selection happens only for owned characters, so a failed purchase cannot select one.
			if (Stuff.Singletone.LockalStuffOnClient.PersonageExist(CharacterSelectorManager.Instance.CurrentCharacterType))
			{
				CharacterSelectorManager.Instance.SelectCurrentCharacter();
				UpdatePanel(CharacterSelectorManager.Instance.CurrentCharacterType);
			}
		}

		/// <summary>
		/// Not owned: buy sprites, blocked while the level or the money is short. Owned: select
		/// sprites, blocked when the shown character's index equals the int value of the selected
		/// character's CharacterType. That second check relies on the selector index matching the
		/// enum order.
		/// </summary>
		private void UpdateBuyButton()
		{
			buyButton.UpdateListener(BuyOrChange);
			buyButton.ActivateDeactivate(true);
			CharacterType characterType = Stuff.Singletone.AllStuff.GetItemById<CharacterStuffItem>(StatsProfile.CharacterItemId).CharacterType;
			if (!Stuff.Singletone.LockalStuffOnClient.PersonageExist(CharacterSelectorManager.Instance.CurrentCharacterType))
			{
				StuffType mainInfo = Stuff.Singletone.AllStuff.GetPersonageByType(CharacterSelectorManager.Instance.CurrentCharacterType).MainInfo;
				buyButton.SetBuySprites(mainInfo.exp > NetworkStoreManager.Instance.AccountXp || mainInfo.cost > NetworkStoreManager.Instance.Money);
			}
			else
			{
				buyButton.SetSelectedSperite(CharacterSelectorManager.Instance.CurrentCharacterTypeIndex == (int)characterType);
			}
		}
	}

	/// <summary>
	/// Lists the skins of one character. The SkinItem objects are reused across characters and are
	/// rebound or trimmed to fit the new character.
	/// </summary>
	[Serializable]
	public class SkinPanel : ShopPanel
	{
		public GameObject SkinItemPrefab;

		public Transform ContentPlace;

		public SkinItem.SkinItemUiStuff UiStuffForItem;

		private CharacterType characterType;

		private int currentID;

		private CharacterStuff currentSlectorStuff;

		private List<SkinItem> skinItems = new List<SkinItem>();

		/// <summary>
		/// Reuses skin items by position, creates any missing ones and trims any surplus first. For
		/// example, five items and a character with three skins gives ClearItems(2), then the three
		/// remaining items are rebound by index.
		/// </summary>
		public void UpdatePanel(CharacterStuff stuff)
		{
			currentSlectorStuff = stuff;
			characterType = stuff.CharacterType;
			if (skinItems.Count > stuff.CharacterSkins.Length)
			{
				ClearItems(skinItems.Count - stuff.CharacterSkins.Length);
			}
			if (0 < stuff.CharacterSkins.Length)
			{
				for (int i = 0; i < stuff.CharacterSkins.Length; i++)
				{
					SkinStuffItem skinStuffItem = stuff.CharacterSkins[i];
					if (i < skinItems.Count)
					{
						ChangeItem(skinItems[i], skinStuffItem, i);
					}
					else
					{
						skinItems.Add(CreateItem(skinStuffItem, i));
					}
				}
			}
			// The current selection starts from the selector's skin index each time the panel is
			// refreshed.
			currentID = CharacterSelectorManager.Instance.CurrentSkinIndex;
			ChangeScrollUI(currentID);
			buyButton.UpdateListener(BuyOrChange);
		}

		private void BuyOrChange()
		{
			if (Stuff.Singletone.LockalStuffOnClient.Exist(skinItems[currentID].StuffItem.MainInfo.id))
			{
				Change();
			}
			else
			{
				Buy();
			}
			ChangeScrollUI(currentID);
		}

		/// <summary>
		/// A skin for a character the player does not own sends them to the Character tab instead
		/// of buying.
		/// </summary>
		private void Buy()
		{
			if (!Stuff.Singletone.LockalStuffOnClient.PersonageExist(skinItems[currentID].StuffItem.ForCharacter))
			{
				UINetworkStoreManager.Singletone.ChangeStorePanel(StufCategory.Character);
				return;
			}
			waitPanel.gameObject.SetActive(true);
			int id = skinItems[currentID].StuffItem.MainInfo.id;
			bool isInApp = skinItems[currentID].StuffItem.IsInApp;
			NetworkStoreManager.Instance.BuyItem(id, isInApp, delegate(bool isRespos)
			{
				if (isRespos)
				{
					Change();
				}
				ChangeScrollUI(currentID);
				waitPanel.gameObject.SetActive(false);
			}, true, 1);
		}

		private void Change()
		{
			// Acts only on owned skins. If the skin's character is not owned it switches to the
			// Character tab; otherwise it calls SelectCurrentCharacter.
			if (Stuff.Singletone.LockalStuffOnClient.Exist(skinItems[currentID].StuffItem.Id))
			{
				if (!Stuff.Singletone.LockalStuffOnClient.PersonageExist(skinItems[currentID].StuffItem.ForCharacter))
				{
					UINetworkStoreManager.Singletone.ChangeStorePanel(StufCategory.Character);
				}
				else if (Stuff.Singletone.LockalStuffOnClient.PersonageExist(skinItems[currentID].StuffItem.ForCharacter))
				{
					CharacterSelectorManager.Instance.SelectCurrentCharacter();
				}
				else
				{
					StatsProfile.SkinItemId = skinItems[currentID].StuffItem.Id;
				}
			}
		}

		/// <summary>
		/// Stores the clicked index, clears that skin's cursor (after bounds and null checks),
		/// switches the preview skin and repaints.
		/// </summary>
		private void OnClik(int id)
		{
			currentID = id;
			if (skinItems.Count > id && null != skinItems[currentID] && skinItems[currentID].StuffItem != null)
			{
				NetworkStoreCursorManager.Singletone.RemoveItem(skinItems[currentID].StuffItem.Id);
			}
			CharacterSelectorManager.Instance.ChangeSkinButton(id);
			ChangeScrollUI(id);
		}

		/// <summary>
		/// An out-of-range id falls back to 0. With no skins the buy button is hidden. Otherwise it
		/// offers to buy unowned skins, and it is blocked when an owned skin's index equals the
		/// saved skin id or when an unowned skin is not available.
		/// </summary>
		private void ChangeScrollUI(int id)
		{
			if (skinItems.Count <= id || id < 0)
			{
				id = 0;
			}
			for (int i = 0; i < skinItems.Count; i++)
			{
				skinItems[i].UpdateItem(i);
			}
			if (skinItems.Count > 0)
			{
				int skinId = currentSlectorStuff.GetSkinId(StatsProfile.GetCharacterSkinIndex(characterType));
				buyButton.ActivateDeactivate(true);
				bool isOwned = Stuff.Singletone.LockalStuffOnClient.Exist(skinItems[id].StuffItem.MainInfo.id);
				buyButton.UpdateButton(!isOwned, (skinId == id && isOwned) || (!isOwned && !NetworkStoreManager.Instance.ItemIsAvailable(skinItems[id].StuffItem)));
			}
			else
			{
				buyButton.ActivateDeactivate(false);
			}
		}

		/// <summary>
		/// The old listeners are removed so that a reused item reports only its new index i.
		/// </summary>
		private void ChangeItem(SkinItem item, SkinStuffItem stuffItem, int i)
		{
			item.Init(UiStuffForItem, stuffItem, currentSlectorStuff);
			item.UpdateItem(i);
			Button button = item.GetComponent<Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(delegate
			{
				OnClik(i);
			});
		}

		private SkinItem CreateItem(SkinStuffItem stuffItem, int i)
		{
			SkinItem skinItem = UnityEngine.Object.Instantiate(SkinItemPrefab).GetComponent<SkinItem>();
			skinItem.Init(UiStuffForItem, stuffItem, currentSlectorStuff);
			// Setting transform.parent keeps the world transform, so the local scale and position
			// are reset afterwards.
			skinItem.transform.parent = ContentPlace;
			skinItem.transform.localScale = Vector3.one;
			skinItem.transform.localPosition = Vector3.zero;
			skinItem.UpdateItem(i);
			skinItem.GetComponent<Button>().onClick.AddListener(delegate
			{
				OnClik(i);
			});
			return skinItem;
		}

		/// <summary>
		/// Destroys the first count items and removes them from the front of the list, so the items
		/// kept are the later ones.
		/// </summary>
		private void ClearItems(int count)
		{
			for (int i = 0; i < count; i++)
			{
				if (skinItems.Count > i)
				{
					UnityEngine.Object.Destroy(skinItems[i].gameObject);
				}
			}
			skinItems.RemoveRange(0, count);
		}
	}

	/// <summary>
	/// Tab buttons keyed by category. Update deselects them all and then selects one. A missing
	/// Button or sprite makes Select or Deselect do nothing.
	/// </summary>
	[Serializable]
	public class ShopButtons
	{
		[Serializable]
		public class ButtonSetups
		{
			public Button Button;

			public Sprite OnSprite;

			public Sprite OffSprite;

			public void Select()
			{
				if (null == Button)
				{
					return;
				}
				if (null == OnSprite)
				{
					return;
				}
				Button.image.sprite = OnSprite;
			}

			public void Deselect()
			{
				if (null == Button)
				{
					return;
				}
				if (null == OffSprite)
				{
					return;
				}
				Button.image.sprite = OffSprite;
			}
		}

		public ButtonSetups CharactersButton;

		public ButtonSetups SkinsButton;

		public ButtonSetups BoostButton;

		public ButtonSetups CaseButton;

		public ButtonSetups MoneyButton;

		private Dictionary<StufCategory, ButtonSetups> Buttons = new Dictionary<StufCategory, ButtonSetups>();

		public void Init(StufCategory storeState)
		{
			Buttons.Clear();
			Buttons.Add(StufCategory.Character, CharactersButton);
			Buttons.Add(StufCategory.Skin, SkinsButton);
			Buttons.Add(StufCategory.Boost, BoostButton);
			Buttons.Add(StufCategory.Case, CaseButton);
			Buttons.Add(StufCategory.Money, MoneyButton);
			Update(storeState);
		}

		public void Update(StufCategory storeState)
		{
			foreach (KeyValuePair<StufCategory, ButtonSetups> button in Buttons)
			{
				button.Value.Deselect();
			}
			Buttons[storeState].Select();
		}
	}

	[Serializable]
	public class StuffIcons
	{
		public Sprite DefaultIcon;

		public Sprite SkinIcon;

		public Sprite BoostIcon;

		public Sprite CharacterIcon;

		public Sprite MoneyIcon;

		public Sprite ExpIcon;

		/// <summary>
		/// The checks run in order and a later match overwrites an earlier one, so a case logo,
		/// when present, always wins. DefaultIcon remains when nothing matches.
		/// </summary>
		public Sprite GetIcon(StuffItemBase itemBase)
		{
			Sprite result = DefaultIcon;
			if (itemBase is SkinStuffItem)
			{
				result = SkinIcon;
			}
			if (itemBase is BoostStuffItem)
			{
				result = BoostIcon;
			}
			if (itemBase is MoneyStuffItem)
			{
				result = MoneyIcon;
			}
			if (itemBase is CharacterStuffItem)
			{
				result = CharacterIcon;
			}
			CaseStuffItem caseStuffItem = itemBase as CaseStuffItem;
			if (caseStuffItem != null && null != caseStuffItem.LogoImage)
			{
				result = caseStuffItem.LogoImage;
			}
			return result;
		}
	}

	/// <summary>
	/// A scroll of purchasable cases. Buying a case opens it immediately, and ShowOpenPanel is the
	/// reward popup that the money panel also uses.
	/// </summary>
	[Serializable]
	public class CasePanel : ShopPanel
	{
		private bool scrollInited;

		public StuffIcons Icons;

		public Button OpenButton;

		public GameObject BuyCaseIetm;

		public InfiniteScroll Scroll;

		public CaseItem CaseOpenItemPrefab;

		public Transform OpenCasePpanel;

		public Transform OpenCaseItemPlace;

		public override void Init(BuyButton bButton, Transform waitingPanel)
		{
			base.Init(bButton, waitingPanel);
			OpenButton.onClick.AddListener(Open);
		}

		public void UpdatePanel()
		{
			InitScroll();
		}

		/// <summary>
		/// Never blocks the button; it only shows buy sprites and rebinds Buy.
		/// </summary>
		public void UpddteBuyButtont()
		{
			buyButton.SetBuySprites(false);
			buyButton.ActivateDeactivate(true);
			buyButton.UpdateListener(Buy);
		}

		public void Open()
		{
			Open(Scroll.GetCenterItem().GetComponent<CaseScrollItem>().Id);
		}

		/// <summary>
		/// Shows the wait panel, then handles the response on the main thread after player data is
		/// refreshed. The popup appears only when the response is OK.
		/// </summary>
		public void Open(int id)
		{
			waitPanel.gameObject.SetActive(true);
			NetworkStoreManager.Instance.OpenItem(id, delegate(OpenCaseResponse response)
			{
				MainThreadExecuter.Instance.Run(delegate
				{
					NetworkStoreManager.Instance.UpdatePlayerData(delegate
					{
						waitPanel.gameObject.SetActive(false);
						if (response.IsOk)
						{
							ShowOpenPanel(response.data);
						}
					});
				});
			});
		}

		public void Buy()
		{
			int id = Scroll.GetCenterItem().GetComponent<CaseScrollItem>().Id;
			bool isInApp = Stuff.Singletone.AllStuff.GetItemById(Scroll.GetCenterItem().GetComponent<CaseScrollItem>().Id).IsInApp;
			waitPanel.gameObject.SetActive(true);
			// On success, Open reads the centre item again when the callback runs, and opens that
			// one.
			NetworkStoreManager.Instance.BuyItem(id, isInApp, delegate(bool isRespos)
			{
				waitPanel.gameObject.SetActive(false);
				if (isRespos)
				{
					Open();
				}
			}, false, 1);
		}

		/// <summary>
		/// Clears the previous rewards, then adds a money row and an experience row when those
		/// amounts are positive, plus one row for each won item. Won skins, boosts and characters
		/// also get a cursor queued under their tab.
		/// </summary>
		public void ShowOpenPanel(OpenCaseData openCaseData)
		{
			int childCount = OpenCaseItemPlace.childCount;
			// Iterates by index from the end. Destroy takes effect at the end of the frame, so
			// childCount does not change during the loop.
			for (int i = childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(OpenCaseItemPlace.GetChild(i).gameObject);
			}
			if (openCaseData.money > 0)
			{
				CreateItem("Money".ToUpper(), TextUtils.FormatPrice(openCaseData.money), Icons.MoneyIcon);
			}
			if (openCaseData.exp > 0)
			{
				CreateItem("Experience".ToUpper(), openCaseData.exp.ToString(), Icons.ExpIcon);
			}
			if (openCaseData.stuff != null)
			{
				foreach (CaseStuff stuff in openCaseData.stuff)
				{
					StuffItemBase wonItem = Stuff.Singletone.AllStuff.GetItemById(stuff.typeId);
					SkinStuffItem skinStuffItem = wonItem as SkinStuffItem;
					BoostStuffItem boostStuffItem = wonItem as BoostStuffItem;
					CharacterStuffItem characterStuffItem = wonItem as CharacterStuffItem;						
					string description = wonItem.Description;
					if (skinStuffItem != null)
					{
						// Skins and boosts get a generated description; characters and other items
						// keep their own Description.
						description = skinStuffItem.GetPreNameStrig();
						NetworkStoreCursorManager.Singletone.TryAddItem(stuff.typeId, StufCategory.Skin);
					}
					else if (boostStuffItem != null)
					{
						description = boostStuffItem.GetBoostersStringAndDuration();
						NetworkStoreCursorManager.Singletone.TryAddItem(stuff.typeId, StufCategory.Boost);
					}
					else if(characterStuffItem != null)
					{
						NetworkStoreCursorManager.Singletone.TryAddItem(stuff.typeId, StufCategory.Character);
					}
					// Called once for each won item.
					NetworkStoreManager.Instance.CheckEnoughMoney();
					CreateItem(wonItem.MainInfo.name.ToUpper(), description, Icons.GetIcon(wonItem));
				}
			}
			OpenCasePpanel.gameObject.SetActive(true);
		}

		private void CreateItem(string title, string description, Sprite logo)
		{
			CaseItem caseItem = UnityEngine.Object.Instantiate(CaseOpenItemPrefab.gameObject).GetComponent<CaseItem>();
			caseItem.TitleLable.text = title;
			caseItem.Logo.sprite = logo;
			caseItem.transform.parent = OpenCaseItemPlace;
			caseItem.transform.localScale = Vector3.one;
			caseItem.transform.localPosition = Vector3.zero;
			caseItem.Description.text = description;
		}
		
		/// <summary>
		/// Rebuilds the scroll when PrefabItems is null, when a prefab item lacks CaseScrollItem,
		/// or when a prefab item matches no store case on description, label, price and id. Only
		/// prefab items are checked against the store list, not the other way round, and an empty
		/// PrefabItems array leaves the scroll unchanged.
		/// </summary>
		private void InitScroll()
		{
			List<GameObject> list = new List<GameObject>();
			CaseStuffItem[] itemsForStoreView = Stuff.Singletone.GetItemsForStoreView<CaseStuffItem>();
			bool needsRebuild = false;
			if (Scroll.PrefabItems != null)
			{
				foreach (RectTransform rectTransform in Scroll.PrefabItems)
				{
					CaseScrollItem scrollItem = rectTransform.GetComponent<CaseScrollItem>();
					if (null == scrollItem)
					{
						needsRebuild = true;
						break;
					}
					foreach (CaseStuffItem caseStuffItem in itemsForStoreView)
					{
						// Each prefab item starts as a mismatch and is cleared only when some case
						// item equals it on every field. The first prefab item left a mismatch
						// stops the check, so the scroll is rebuilt.
						needsRebuild = true;
						bool isMatch = scrollItem.Description.text.Equals(caseStuffItem.Description);
						isMatch = isMatch && scrollItem.Description.text.Equals(caseStuffItem.Description);
						isMatch = isMatch && scrollItem.Lable.text.Equals(caseStuffItem.MainInfo.name.ToUpper());
						isMatch = isMatch && scrollItem.Price.text.Equals(caseStuffItem.PriceString);
						isMatch = isMatch && scrollItem.Id == caseStuffItem.Id;
						if (isMatch)
						{
							needsRebuild = false;
							break;
						}
					}
					if (needsRebuild)
					{
						break;
					}
				}
			}
			else
			{
				needsRebuild = true;
			}
			if (needsRebuild)
			{
				// Built in reverse store order, the same as the money scroll.
				for (int i = itemsForStoreView.Length - 1; i >= 0; i--)
				{
					CaseScrollItem newScrollItem = UnityEngine.Object.Instantiate(BuyCaseIetm).GetComponent<CaseScrollItem>();
					CaseStuffItem newCaseItem = itemsForStoreView[i];
					list.Add(newScrollItem.gameObject);
					newScrollItem.Lable.text = newCaseItem.MainInfo.name.ToUpper();
					newScrollItem.Lable.color = newCaseItem.NameColor;
					newScrollItem.MainImage.sprite = newCaseItem.LogoImage;
					newScrollItem.FxImage.sprite = newCaseItem.LogoImage;
					newScrollItem.Description.text = newCaseItem.Description;
					newScrollItem.Price.text = newCaseItem.PriceString;
					newScrollItem.Id = newCaseItem.MainInfo.id;
				}
				Scroll.UpdateContent(list.ToArray());
				scrollInited = true;
			}
		}
	}

	/// <summary>
	/// A scroll of boosts with live timers. The buy button blocks boosts that are already active,
	/// and clears a boost's cursor after it has stayed centred for a while.
	/// </summary>
	[Serializable]
	public class BoostPanel : ShopPanel
	{
		public InfiniteScroll Scroll;

		public UIBoostScrollItem ScrollItemPrefab;

		/// <summary>
		/// Scroll item id to the scroll objects with that id. It is a list because Scroll.content
		/// can hold more than one object with the same id.
		/// </summary>
		private Dictionary<int, List<UIBoostScrollItem>> scrollItems;

		private bool scrollInited;

		/// <summary>
		/// Together with lastItem and removeTimer, this tracks how long the same boost has stayed
		/// at the scroll centre.
		/// </summary>
		private int cenetrItemId = -1;

		private int lastItem = -1;

		private float removeTimer = 0f;

		/// <summary>
		/// Does nothing until OnContentUpdate has built the map. After that it ticks every item's
		/// timer and then the button.
		/// </summary>
		public override void Update(float deltaTime)
		{
			if (scrollItems == null || scrollItems.Count <= 0)
			{
				return;
			}
			foreach (KeyValuePair<int, List<UIBoostScrollItem>> scrollItem in scrollItems)
			{
				foreach (UIBoostScrollItem item in scrollItem.Value)
				{
					item.UpdateTimer(item.Id);
				}
			}
			UpdateBuyButton();
		}

		/// <summary>
		/// Refreshes every existing item from AllStuff, then calls InitScroll to decide whether the
		/// content must be rebuilt.
		/// </summary>
		public void UpdatePanel()
		{
			if (scrollItems != null)
			{
				foreach (KeyValuePair<int, List<UIBoostScrollItem>> scrollItem in scrollItems)
				{
					foreach (UIBoostScrollItem item in scrollItem.Value)
					{
						item.UpdateDisplay(Stuff.Singletone.AllStuff.GetItemById<BoostStuffItem>(item.Id));
					}
				}
			}
			InitScroll();
		}

		private GameObject CreateItem(BoostStuffItem stuffItem)
		{
			UIBoostScrollItem scrollItem = UnityEngine.Object.Instantiate(ScrollItemPrefab).GetComponent<UIBoostScrollItem>();
			scrollItem.UpdateDisplay(stuffItem);
			scrollItem.transform.localPosition = Vector3.zero;
			scrollItem.transform.localScale = Vector3.one;
			return scrollItem.gameObject;
		}

		/// <summary>
		/// Adds Time.deltaTime for each call that finds the same centre item, and resets on a
		/// change. Past one second, a false entry for the item in StatsProfile.CursoredItems clears
		/// its cursor. The button is blocked when the boost is still running locally, is missing
		/// from AllStuff, or costs more than the player has.
		/// </summary>
		public void UpdateBuyButton()
		{
			if (buyButton == null)
			{
				return;
			}
			cenetrItemId = Scroll.GetCenterItem().GetComponent<UIBoostScrollItem>().Id;
			if (cenetrItemId == lastItem)
			{
				removeTimer += Time.deltaTime;
			}
			else
			{
				removeTimer = 0f;
			}
			lastItem = cenetrItemId;
			BoostStuffItem boostItem = Stuff.Singletone.LockalStuffOnClient.GetItemById<BoostStuffItem>(cenetrItemId);
			bool isActive = boostItem != null && boostItem.Remain > 0;
			boostItem = Stuff.Singletone.AllStuff.GetItemById<BoostStuffItem>(cenetrItemId);
			bool isAffordable = boostItem != null && boostItem.Price <= NetworkStoreManager.Instance.Money;
			if (removeTimer > 1f && (StatsProfile.CursoredItems.ContainsKey(cenetrItemId) && !StatsProfile.CursoredItems[cenetrItemId]))
			{
				NetworkStoreCursorManager.Singletone.RemoveItem(cenetrItemId);
			}
			buyButton.SetBuySprites(isActive || !isAffordable);
			buyButton.ActivateDeactivate(true);
			buyButton.UpdateListener(Buy);
		}

		/// <summary>
		/// Groups the scroll's current children by id, then refreshes them.
		/// </summary>
		private void OnContentUpdate()
		{
			scrollItems = new Dictionary<int, List<UIBoostScrollItem>>();
			foreach (Transform content in Scroll.content)
			{
				UIBoostScrollItem scrollItem = content.GetComponent<UIBoostScrollItem>();
				if (!scrollItems.ContainsKey(scrollItem.Id))
				{
					scrollItems.Add(scrollItem.Id, new List<UIBoostScrollItem>());
				}
				scrollItems[scrollItem.Id].Add(scrollItem);
			}
			UpdatePanel();
		}

		/// <summary>
		/// Does nothing before the item map exists. The callback only hides the wait panel; the
		/// button is repainted on the next Update.
		/// </summary>
		private void Buy()
		{
			if (scrollItems != null)
			{
				int id = Scroll.GetCenterItem().GetComponent<UIBoostScrollItem>().Id;
				bool isInApp = Stuff.Singletone.AllStuff.GetItemById(Scroll.GetCenterItem().GetComponent<UIBoostScrollItem>().Id).IsInApp;
				waitPanel.gameObject.SetActive(true);
				NetworkStoreManager.Instance.BuyItem(id, isInApp, delegate(bool isRespos)
				{
					waitPanel.gameObject.SetActive(false);
				}, true, 1);
			}
		}

		private void InitScroll()
		{
			List<GameObject> list = new List<GameObject>();
			// Rebuilds only when PrefabItems is missing or its length differs from the number of
			// store boosts.
			if (Scroll.PrefabItems == null || Scroll.PrefabItems.Length != Stuff.Singletone.GetItemsForStoreView<BoostStuffItem>().Length)
			{
				BoostStuffItem[] itemsForStoreView = Stuff.Singletone.GetItemsForStoreView<BoostStuffItem>();
				foreach (BoostStuffItem stuffItem in itemsForStoreView)
				{
					list.Add(CreateItem(stuffItem));
				}
				// Both callbacks are assigned before UpdateContent, so they are in place for
				// whatever that call triggers.
				Scroll.OnContentUpdate = OnContentUpdate;
				Scroll.OnSelectItem = UpdateBuyButton;
				Scroll.UpdateContent(list.ToArray());
				scrollInited = true;
			}
		}
	}
}
