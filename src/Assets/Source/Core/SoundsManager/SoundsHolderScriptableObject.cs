/*
 * Asset edited in the inspector that holds every sound cue and the music mixer SoundsManager uses.
 * SoundsManager reads one instance from ConstantsManager.BattleConfig on first initialization.
 * Callers then pass a field such as click to SoundsManager.PlaySound, which picks a clip through
 * GetClipData. A field left null or with no variants is skipped silently, so an unassigned cue
 * plays nothing instead of failing.
 */
using DG.DeAudio;
using UnityEngine;

/// <summary>
/// Adds a ScriptableObjects/Audio/SoundsHolder entry to the Create asset menu. New assets start
/// named SoundsHolder, and order 1 sets the entry's place in that menu.
/// </summary>
[CreateAssetMenu(fileName = "SoundsHolder", menuName = "ScriptableObjects/Audio/SoundsHolder", order = 1)]
public class SoundsHolderScriptableObject : ScriptableObject
{
    /// <summary>
    /// The mixer must expose the parameters LowpassFrequencyMusic and LowpassFrequencyAmbient,
    /// which ToggleLowPassFilter sets to 600 or 22000.
    /// </summary>
    public UnityEngine.Audio.AudioMixer musicAudioMixer;

    /// <summary>
    /// Each DeAudioClipDataVariant holds a variants array. PlaySound hands the result of its
    /// GetClipData to DeAudioManager, and an empty array means the cue is skipped.
    /// </summary>
    public DeAudioClipDataVariant openInventory;
    public DeAudioClipDataVariant closeInventory;
    public DeAudioClipDataVariant cardMouseOver;

    public DeAudioClipDataVariant tamingShake;
    public DeAudioClipDataVariant hitSounds;
    public DeAudioClipDataVariant goToAttack;
    public DeAudioClipDataVariant statusMove;
    public DeAudioClipDataVariant moveSelectSound;

    public DeAudioClipDataVariant cardPlaced;

    public DeAudioClipDataVariant click;

    public DeAudioClipDataVariant cardPicked;
    public DeAudioClipDataVariant endTurn;
    public DeAudioClipDataVariant undo;
    public DeAudioClipDataVariant fullscreenCreatureAppear;
    public DeAudioClipDataVariant fullscreenCreatureDisappear;

    public DeAudioClipDataVariant clickWhistle;
    public DeAudioClipDataVariant useWhistle;
    public DeAudioClipDataVariant hoverWhistle;
    public DeAudioClipDataVariant useFood;
    public DeAudioClipDataVariant statBuff;
    public DeAudioClipDataVariant statDebuff;
    public DeAudioClipDataVariant poisoned;
    public DeAudioClipDataVariant asleep;

    public DeAudioClipDataVariant bookmarkClicked;
    public DeAudioClipDataVariant bookmarkHovered;

    public DeAudioClipDataVariant bookShake;
    public DeAudioClipDataVariant openPauseMenu;
    public DeAudioClipDataVariant closePauseMenu;
    public DeAudioClipDataVariant infuseEssence;
    public DeAudioClipDataVariant emptySyringe;
    public DeAudioClipDataVariant tamingSuccess;
    public DeAudioClipDataVariant tamingFail;
    public DeAudioClipDataVariant creatureDeath;

    public DeAudioClipDataVariant diaryTextAppear;

    public DeAudioClipDataVariant openPile;
    public DeAudioClipDataVariant closePile;
    public DeAudioClipDataVariant openSpyglass;
    public DeAudioClipDataVariant closeSpyglass;
    public DeAudioClipDataVariant clickItem;
    public DeAudioClipDataVariant dialogueBoxLetter;
    public DeAudioClipDataVariant showDialogueBox;
    public DeAudioClipDataVariant hideDialogueBox;

    public DeAudioClipDataVariant wrongAction;
    public DeAudioClipDataVariant rotateArrowsClick;

    public DeAudioClipDataVariant bossPortraitMouseover;
    public DeAudioClipDataVariant popupWindowAppear;
    public DeAudioClipDataVariant popupWindowDisappear;
    public DeAudioClipDataVariant popupButtonMouseover;
    public DeAudioClipDataVariant startNewRunButton;
    public DeAudioClipDataVariant selectStarterClick;
    public DeAudioClipDataVariant randomRerollClick;
    public DeAudioClipDataVariant startFightClick;
    public DeAudioClipDataVariant fightButtonHoverLoop;

    public DeAudioClipDataVariant notebookMouseover;
    public DeAudioClipDataVariant notebookClick;

    public DeAudioClipDataVariant titleScreenClickValidate;
    public DeAudioClipDataVariant titleScreenBackCancel;
    public DeAudioClipDataVariant titleScreenButtonHover;

    public DeAudioClipDataVariant optionsHorizontalMenuSwitch;

    public DeAudioClipDataVariant theWorld;
    public DeAudioClipDataVariant completeHypnosis;
    public DeAudioClipDataVariant invertedWorld;
    public DeAudioClipDataVariant mysticPresence;

    public DeAudioClipDataVariant openRightClickMenu;
    public DeAudioClipDataVariant closeRightClickMenu;

    public DeAudioClipDataVariant unlockLockBreak;

    /// <summary>
    /// The public defaults are 2 and 1.5. Values saved in an asset replace them, so changing these
    /// initializers does not alter assets that already exist.
    /// </summary>
    public float fightButtonHoverFadeInDuration = 2f;
    public float fightButtonHoverFadeOutDuration = 1.5f;
}
