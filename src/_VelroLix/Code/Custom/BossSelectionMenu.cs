/*
 * Runs the boss selection screen: it builds a row of portrait buttons joined by connectors and
 * shows the selected boss's art, name, danger stars, description, depth and location. ShowPanel
 * and HidePanel cover the switch with a screen fade. ShowPanel clears the static SelectedBoss and
 * calls LoadMainPage, which rebuilds the buttons and selects the first boss. SelectBoss updates
 * the details pane through DOTween sequences that are killed and restarted on each selection. The
 * static GetUnlockableStatus and WasBossBeaten also decide the portrait buttons' lock state, tint
 * and hint text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class BossSelectionMenu : MonoBehaviour
{
	[SerializeField] private Canvas mainPanel;

	[SerializeField] private CardIllustrationDisplayer fullArtIllustrationDisplayer;
	[SerializeField] private CardIllustrationDisplayer regularIllustrationDisplayer;
	[SerializeField] private RectTransform illustrationParent;

	[SerializeField] private Image imageTransitionCover;

	[SerializeField] private TextMeshProUGUI bossNameText;

	[SerializeField] private TextMeshProUGUI bossDangerLevelText;

	[SerializeField] private TextMeshProUGUI bossDescriptionText;
	[SerializeField] private TextMeshProUGUI bossListedInfoText;

	[SerializeField] private RectTransform bossPortraitSelectionParent;
	[SerializeField] private GameObject bossPortraitSelectionPrefab;
	[SerializeField] private GameObject portraitConnectorPrefab;
	[SerializeField] private CanvasGroup sidePanelCanvasGroup;
	
	[SerializeField] private XpBar xpBar;
	
	[SerializeField] private TextMeshProUGUI purchaseFullGameText;

	public LocalizedString depthString;
	public LocalizedString locationString;

	public Color disabledConnectorColor;
	
	public float slowMoveAmount = 100f;
	public float slowMoveDuration = 4f;

	private BossDataIndex BossDataIndex => ConstantsManager.BossDataIndex;

	/// <summary>
	/// Holds the current portrait buttons in boss order. LoadMainPage clears and refills it, and
	/// SelectedButton searches it.
	/// </summary>
	private List<BossPortraitSelectionButton> spawnedButtons = new List<BossPortraitSelectionButton>();

	private RectTransform sidePanelRectTransform;
	private CanvasGroup illustrationParentCanvasGroup;
	private Sequence imageTransitionSequence;
	private Sequence textTransitionSequence;
	private Sequence illustrationCrossfadeSequence;
	private Tween illustrationSlideTween;

	/// <summary>
	/// These are captured in Start and serve as the fixed resting points for the text slide and the
	/// illustration pan, so Start must run before any selection animates.
	/// </summary>
	private Vector3 initialPanelPosition;
	private Vector3 initialIllustrationParentPosition;

	private bool isMenuOpen = false;

	/// <summary>
	/// This is static, so the chosen boss outlives this menu. It is null after ShowPanel or
	/// HidePanel until a boss is selected.
	/// </summary>
	public static BossDataScriptableObject SelectedBoss { get; set; }
	public static BossDataScriptableObject DefaultBoss => ConstantsManager.BossDataIndex.GetBossesInOrder().First();
	private BossPortraitSelectionButton SelectedButton =>
		spawnedButtons.Find(button => button.Boss == SelectedBoss);
	
	void Start()
	{
		sidePanelRectTransform = sidePanelCanvasGroup.GetComponent<RectTransform>();
		initialPanelPosition = sidePanelRectTransform.anchoredPosition;
		initialIllustrationParentPosition = illustrationParent.anchoredPosition;
		illustrationParentCanvasGroup = illustrationParent.GetComponent<CanvasGroup>();
	}

    void Update()
    {
    }

    public async void ShowPanel()
	{
		// The flag is set before the awaited fade, so a second call during the fade returns
		// instead of starting a second fade and rebuild.
		if (isMenuOpen)
		{
			return;
		}
		isMenuOpen = true;
		var transition = await FadeManager.FadeIn(0.4f, true, true);
		FadeManager.DestroyFade(transition);
		mainPanel.gameObject.SetActive(true);
		// Clearing the selection stops SelectBoss in LoadMainPage from returning early when the
		// first boss was also the last one selected.
		SelectedBoss = null;
		LoadMainPage();
		await FadeManager.FadeOut(0.4f, true);
	}

	public async void HidePanel()
	{
		if (!isMenuOpen)
		{
			return;
		}

		isMenuOpen = false;
		var transition = await FadeManager.FadeIn(0.5f, true, true);
		FadeManager.DestroyFade(transition);
		mainPanel.gameObject.SetActive(false);
		SelectedBoss = null;
		await FadeManager.FadeOut(0.5f, true);
	}

	public void OnPressedStart()
	{
		UnityEngine.Object.FindFirstObjectByType<TitleScreen>().NewGame();
	}

	public void OnPressedBack()
	{
		UnityEngine.Object.FindFirstObjectByType<DifficultyMenu>().ShowDifficultyMenu();
		HidePanel();
	}

	private void LoadMainPage()
	{
		// The parent's children include connectors, which are not in spawnedButtons, so both loops
		// are needed. Unity's Destroy takes effect at the end of the frame.
		foreach (BossPortraitSelectionButton spawnedButton in spawnedButtons)
		{
			Destroy(spawnedButton.gameObject);
		}
		foreach (Transform child in bossPortraitSelectionParent)
		{
			Destroy(child.gameObject);
		}
		spawnedButtons.Clear();

		List<BossDataScriptableObject> bossesInOrder = BossDataIndex.GetBossesInOrder();
		for (var i = 0; i < bossesInOrder.Count; i++)
		{
			// The variable is declared inside the loop, so each listener captures its own boss
			// rather than the last one.
			BossDataScriptableObject boss = bossesInOrder[i];
			BossPortraitSelectionButton button = GenerateBossSelectionButton(boss);
			// Both a click and a UI select event select the boss. SelectBoss ignores a repeat of
			// the current boss, so it is harmless when both fire.
			button.button.onClick.AddListener(() => SelectBoss(boss));
			EventTrigger.Entry entry = new EventTrigger.Entry
			{
				eventID = EventTriggerType.Select
			};
			entry.callback.AddListener(eventData => SelectBoss(boss));
			button.eventTrigger.triggers.Add(entry);
			spawnedButtons.Add(button);

			// Connectors go only between neighbours: three bosses give button, connector, button,
			// connector, button.
			if (i != bossesInOrder.Count - 1)
			{
				var connector = Instantiate(portraitConnectorPrefab, bossPortraitSelectionParent);
				//If the next button is locked, the connector will get painted gray until the boss unlocks.
				if (GetUnlockableStatus(bossesInOrder[i + 1]) == UnlockableStatus.Locked)
				{
					connector.GetComponent<Image>().color = disabledConnectorColor;
				}
			}
		}
		// This assumes the index returns at least one boss. The same first portrait gets UI focus
		// below when the mouse is not in use.
		SelectBoss(bossesInOrder[0]);

		if (!InputManager.Instance.IsUsingMouse)
		{
			InputManager.SelectGameObject(spawnedButtons[0].gameObject);
		}

		// Demo builds hide the XP bar and show the purchase text in its place.
		if (ConstantsManager.DemoConfig.IsDemoVersion)
		{
			xpBar.gameObject.SetActive(false);
			purchaseFullGameText.gameObject.SetActive(true);
		}
		else
		{
			xpBar.gameObject.SetActive(true);
			purchaseFullGameText.gameObject.SetActive(false);
			xpBar.RefreshXpBarData(XpManager.CurrentLevel, XpManager.GetNumberOfUnlocksLeft(XpManager.CurrentLevel), 0, XpManager.CurrentExperience, XpManager.GetXpRequiredToLevelUp(XpManager.CurrentLevel));
        }
    }

    private BossPortraitSelectionButton GenerateBossSelectionButton(BossDataScriptableObject boss)
	{
		var go = Instantiate(bossPortraitSelectionPrefab, bossPortraitSelectionParent);
		BossPortraitSelectionButton buttonComponent = go.GetComponentInChildren<BossPortraitSelectionButton>();
		
		buttonComponent.SetBoss(boss, GetUnlockableStatus(boss));

		return buttonComponent;
	}

	public enum UnlockableStatus
	{
		Locked, Unseen, Seen
	}
	public static class BossUnlockableStatus { public const UnlockableStatus CanBeUnlocked = UnlockableStatus.Locked; }

	private void SelectBoss(BossDataScriptableObject bossToSelect)
	{
		if (SelectedBoss == bossToSelect) return;
		SelectedBoss = bossToSelect;
		SwitchIllustration(bossToSelect.mainBoss);
		
		bossNameText.text = GetBossName(bossToSelect);
		int dangerLevelToDisplay = bossToSelect.mainBoss.DangerLevel;
		// Any boss that has not been beaten shows zero danger stars.
		if (GetUnlockableStatus(bossToSelect) != UnlockableStatus.Seen)
		{
			dangerLevelToDisplay = 0;
		}
		
		bossDangerLevelText.text = GetDangerLevelText(dangerLevelToDisplay);
		
		
		SwitchText(bossToSelect.description.GetLocalizedString());
		
		bossListedInfoText.text = GetListedInfo(bossToSelect);
	}

	private string GetListedInfo(BossDataScriptableObject boss)
	{
		string result = "";
		// The depth gets an m suffix before it goes into the localized depth variable, for example
		// 1200 becomes 1200m. A line break separates it from the location.
		EffectsAPI.SetLocalizedStringVariable(depthString, "depth", $"{boss.depth}m");
		result += depthString.GetLocalizedString() + "\n";
		EffectsAPI.SetLocalizedStringVariable(locationString, "location", boss.location.GetLocalizedString());
		result += locationString.GetLocalizedString();
		return result;
	}
	
	private string GetDangerLevelText(int dangerLevel)
	{
		string result = "";
		// One sprite tag is added per level: 3 gives three danger_star tags, and 0 or less gives
		// an empty string.
		for (int i = 0; i < dangerLevel; i++)
		{
			result += "<sprite name=danger_star>";
		}

		return result;
	}

	private string GetBossName(BossDataScriptableObject boss)
	{
		if (GetUnlockableStatus(boss) != UnlockableStatus.Seen)
		{
			return "???";
		}
		// Only Seen bosses reach this line. The override flag chooses the localized override name
		// over the creature's own name.
		return boss.overrideName ? boss.overrideNameString.GetLocalizedString() : boss.mainBoss.CreatureName;
	}

	private void SwitchIllustration(CreatureScriptableObject creatureToShow)
	{
		CardIllustrationDisplayer illustrationDisplayer = fullArtIllustrationDisplayer;
		// Killing the running sequence lets a quick new selection restart the transition instead
		// of queueing behind the old one.
		imageTransitionSequence?.Kill();
		imageTransitionSequence = DOTween.Sequence();
		//fade to black
		imageTransitionSequence.Append(imageTransitionCover.DOFade(1, 0.25f));
		imageTransitionSequence.AppendCallback(() => LoadIllustrationImage(creatureToShow));
		imageTransitionSequence.AppendCallback(() =>
		{
			// This reads SelectedBoss when the callback runs, 0.25 s after the call, so the tint
			// follows the latest selection. It is applied to the full-art displayer.
			UnlockableStatus status = GetUnlockableStatus(SelectedBoss);
			illustrationDisplayer.illustrationImage.color = status == UnlockableStatus.Seen ? Color.white : Color.black;
			illustrationDisplayer.BackgroundImage.color = status == UnlockableStatus.Locked ? Color.black : Color.white;
		});
		imageTransitionSequence.AppendCallback(() => StartIllustrationLeftPane());
		//painting the transition cover transparent again! also it waits a bit before fading away
		imageTransitionSequence.Append(imageTransitionCover.DOFade(0, 3f).SetDelay(0.2f));
	}

	private void CrossfadeIllustration(CreatureScriptableObject creatureToShow)
	{
		// Fades the illustration group out over 0.3 s, swaps the image while it is hidden, then
		// fades it back in over 0.3 s.
		illustrationCrossfadeSequence?.Kill();
		illustrationCrossfadeSequence = DOTween.Sequence();
		illustrationCrossfadeSequence.Append(illustrationParentCanvasGroup.DOFade(0, 0.3f));
		illustrationCrossfadeSequence.AppendCallback(() => LoadIllustrationImage(creatureToShow));
		illustrationCrossfadeSequence.Append(illustrationParentCanvasGroup.DOFade(1, 0.3f));
	}

	private void LoadIllustrationImage(CreatureScriptableObject creatureToShow)
	{
		// Only one displayer is active at a time: the full-art one for Fullscreen creatures and
		// the regular card layout for every other type.
		if (creatureToShow.CardType == CreatureScriptableObject.CreatureCardType.Fullscreen)
		{
			fullArtIllustrationDisplayer.gameObject.SetActive(true);
			fullArtIllustrationDisplayer.DisplayCreatureScriptableObject(creatureToShow);
            regularIllustrationDisplayer.gameObject.SetActive(false);
		}
		else
		{
			fullArtIllustrationDisplayer.gameObject.SetActive(false);
			regularIllustrationDisplayer.DisplayCreatureScriptableObject(creatureToShow);
            regularIllustrationDisplayer.gameObject.SetActive(true);
        }
	}

	private void StartIllustrationLeftPane()
	{
		if (illustrationParent == null)
			return;
		// Stopping any running pan and snapping back means each selection pans from the same
		// start. With the default values, the pan moves 100 units to the right over 4 seconds.
		illustrationParent.DOKill();
		illustrationParent.anchoredPosition = initialIllustrationParentPosition;
		illustrationParent.DOAnchorPos(new Vector2(initialIllustrationParentPosition.x + slowMoveAmount, initialIllustrationParentPosition.y), slowMoveDuration);
	}

	private void SwitchText(string text)
	{
		textTransitionSequence?.Kill();
		textTransitionSequence = DOTween.Sequence();
		// The 10-unit nudge is relative, but the move back targets the stored absolute position,
		// so interrupted switches do not make the panel drift.
		textTransitionSequence.AppendCallback(() => sidePanelRectTransform.anchoredPosition += Vector2.right * 10f);
		textTransitionSequence.Append(sidePanelCanvasGroup.DOFade(1, 3f).From(0).SetDelay(0.2f));
		textTransitionSequence.Join(sidePanelRectTransform.DOAnchorPos(initialPanelPosition, 1f));

		
		// The text is set immediately; the sequence only animates the panel's position and alpha.
		bossDescriptionText.text = text;
	}

	public static bool WasBossBeaten(BossDataScriptableObject boss)
	{
		// A value of -1 means no recorded victory. A win in either the vanilla game mode or the
		// current game mode counts as beaten.
		int highestVanillaDifficulty = UnlockablesManager.GetBossVictoryHighestDifficultyLevel(boss, GameModeManager.VanillaGameMode);
		int highestDimmiDifficulty = UnlockablesManager.GetBossVictoryHighestDifficultyLevel(boss, GameModeManager.CurrentGameMode);
		return highestVanillaDifficulty != -1 || highestDimmiDifficulty != -1;
	}
    
	public static UnlockableStatus GetUnlockableStatus(BossDataScriptableObject boss)
	{
		// The checks run in order and return at the first lock: player level, demo ban, then
		// whether the previous boss is beaten. The first boss has no previous boss and skips that
		// check.
		if (XpManager.CurrentLevel < boss.levelUnlock)
		{
			return UnlockableStatus.Locked;
		}

		if (ConstantsManager.DemoConfig.IsDemoVersion && ConstantsManager.DemoConfig.DemoBannedBosses.Contains(boss))
		{
			return UnlockableStatus.Locked;
		}

		BossDataScriptableObject bossBefore = ConstantsManager.BossDataIndex.GetPreviousBoss(boss);
		if (bossBefore != null)
		{
			if (!WasBossBeaten(bossBefore))
			{
				return UnlockableStatus.Locked;
			}
		}

		// An unlocked boss that was never beaten is Unseen, and a beaten one is Seen. For example,
		// a level 5 player, a boss unlocking at level 3 and a beaten previous boss give Unseen
		// until this boss is beaten.
		if (!WasBossBeaten(boss))
		{
			return UnlockableStatus.Unseen;
		}

		return UnlockableStatus.Seen;
	}
}
