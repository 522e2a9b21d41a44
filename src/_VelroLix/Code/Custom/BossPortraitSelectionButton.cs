/*
 * Sets up one boss portrait in the selection list from a boss and its unlock status, and plays the
 * hover sound when a mouse hovers it or a controller selects it. SetBoss must be called first: it
 * stores the boss, loads and tints the portrait, toggles the lock icon, grower, outline and sound
 * flag, then refreshes the difficulty star and the unlock hint, both of which read the stored
 * Boss.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BossPortraitSelectionButton : MonoBehaviour
{
	[SerializeField]
	private CardIllustrationDisplayer cardIllustrationDisplayer;
	[SerializeField]
	public BetterButton button;
	public EventTrigger eventTrigger;
	[SerializeField]
	private TextMeshProUGUI levelUnlockDisplay;
	[SerializeField]
	private LocalizedString levelText;
	[SerializeField]
	private LocalizedString beatPreviousBossText;
	[SerializeField]
	private ButtonGrower buttonGrower;
	[SerializeField]
	private SelectionOutlineEnabler selectionOutlineEnabler;

	[SerializeField]
	private Image lockIcon;
	[SerializeField]
	private Image difficultyStar;

	public ButtonGrower ButtonGrower => this.buttonGrower;
    public SelectionOutlineEnabler SelectionOutlineEnabler => this.selectionOutlineEnabler;
    public BossDataScriptableObject Boss { get; private set; }

	private bool shouldPlaySoundOnSelect = true;

	public void SetBoss(BossDataScriptableObject bossData, BossSelectionMenu.UnlockableStatus status)
	{
		Boss = bossData;
		CardIllustrationDisplayer.LoadOffsetedIllustration(this.cardIllustrationDisplayer.illustrationImage, Boss.mainBoss.CreatureIllustration.illustration, Boss.portraitOffset);
		CardIllustrationDisplayer.LoadOffsetedIllustration(this.cardIllustrationDisplayer.BackgroundImage, Boss.mainBoss.BackgroundIllustration.illustration, Boss.portraitOffset);
		// Only a Seen boss shows its creature in color. Unseen and Locked draw it black, and the
		// background turns black only when Locked, so an Unseen boss appears as a black figure on
		// its normal background.
		this.cardIllustrationDisplayer.illustrationImage.color = ((status == BossSelectionMenu.UnlockableStatus.Seen) ? Color.white : Color.black);
		this.cardIllustrationDisplayer.BackgroundImage.color = ((status == BossSelectionMenu.UnlockableStatus.Locked) ? Color.black : Color.white);
		// Status 0 is Locked in the UnlockableStatus enum. This check and the later != 0 checks
		// enable the button, grower, outline and sounds only for Unseen and Seen bosses.
		button.interactable = (status != 0);
		bool isLocked = XpManager.CurrentLevel < Boss.levelUnlock;
		bool isBannedInDemo = ConstantsManager.DemoConfig.IsDemoVersion && ConstantsManager.DemoConfig.DemoBannedBosses.Contains(Boss);
		// The icon appears only for a level lock or a demo ban. A boss that is locked only because
		// the previous boss is unbeaten shows the hint text instead.
		lockIcon.gameObject.SetActive(status == BossSelectionMenu.UnlockableStatus.Locked && (isLocked || isBannedInDemo));
		this.buttonGrower.enabled = (status != 0);
		this.selectionOutlineEnabler.enabled = (status != 0);
		RefreshDifficultyStar();
		RefreshLevelDisplay(status);
		this.shouldPlaySoundOnSelect = (status != 0);
	}

	private void RefreshLevelDisplay(BossSelectionMenu.UnlockableStatus status)
	{
		// The checks run in the same order as BossSelectionMenu.GetUnlockableStatus, so the hint
		// gives the first reason the boss is locked. A demo ban shows no text.
		if (status != BossSelectionMenu.UnlockableStatus.Locked)
		{
			this.levelUnlockDisplay.text = "";
		}
		else if (ConstantsManager.DemoConfig.IsDemoVersion && ConstantsManager.DemoConfig.DemoBannedBosses.Contains(Boss))
		{
			this.levelUnlockDisplay.text = "";
		}
		else if (XpManager.CurrentLevel < Boss.levelUnlock)
		{
			EffectsAPI.SetLocalizedStringVariable(this.levelText, "level", Boss.levelUnlock.ToString());
			this.levelUnlockDisplay.text = this.levelText.GetLocalizedString();
		}
		else if (!BossSelectionMenu.WasBossBeaten(ConstantsManager.BossDataIndex.GetPreviousBoss(Boss)))
		{
			this.levelUnlockDisplay.text = this.beatPreviousBossText.GetLocalizedString();
		}
		else
		{
			this.levelUnlockDisplay.text = "";
		}
	}

	private void RefreshDifficultyStar()
	{
		int highestDifficulty = UnlockablesManager.GetBossVictoryHighestDifficultyLevel(Boss, GameModeManager.CurrentGameMode);
		// A value of -1 means there is no recorded victory in the current game mode. Otherwise the
		// star uses the sprite for the highest difficulty beaten.
		this.difficultyStar.gameObject.SetActive(highestDifficulty >= 0);
		if (highestDifficulty >= 0)
		{
			this.difficultyStar.sprite = DifficultyConfig.GetDifficulty(highestDifficulty).victoryStar;
		}
	}
	
	public void OnHover()
	{
		// Mouse users hear the sound on hover, and other input users hear it on selection, so each
		// input method plays it once.
		if (InputManager.Instance.IsUsingMouse && shouldPlaySoundOnSelect)
		{
			SoundsManager.PlaySound(SoundsManager.SoundsHolder.bossPortraitMouseover);
		}
	}

	public void OnSelect()
	{
		if (!InputManager.Instance.IsUsingMouse && shouldPlaySoundOnSelect)
		{
			SoundsManager.PlaySound(SoundsManager.SoundsHolder.bossPortraitMouseover);
		}
	}
}
