/*
 * Base for diary events. A subclass's PlayEventInternal drives a linear script by awaiting
 * ShowText for fading text blocks, RequestPlayerChoice for buttons, and card selection through
 * EventAPI. It ends with CompleteEvent, which hides the event and loads the next one. Initialize
 * must run before PlayEvent, since it creates EventAPI and the seeded generator and stores the
 * event instance that CompleteEvent and GetEventIllustration read. Button clicks complete
 * whichever completeSelectionTask is current, so RepeatLastPlayerChoice can wait on the same
 * buttons again, and once the script moves on, BlockLatestButtonChoices marks the clicked button
 * as chosen and the others as discarded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using DG.Tweening;
using DisplayScripts;
using TMPro;
using UnityEngine.Localization;

public abstract class AbstractDiaryEventBehaviour
{
    public List<LocalizedString> eventMessages = new List<LocalizedString>();
    protected DiaryEventInstance diarySequence;
    /// <summary>
    /// Replaced on every request; a button click sets its result to that button's index.
    /// </summary>
    private TaskCompletionSource<int> completeSelectionTask;
    private List<GameObject> spawnedButtonChoices = new();
    /// <summary>
    /// -1 means no button has been clicked since the last block.
    /// </summary>
    protected int latestSelectedChoice = -1;
    protected SeededNumberGenerator seededNumberGenerator = new SeededNumberGenerator(null);
    protected abstract UniTask PlayEventInternal();

    protected DiaryEventAPI EventAPI { get; private set; }
    
    private float calculatedTextSizeMultiplier = 1f;

    public void Initialize(DiaryEventInstance diarySequence, string seed)
    {
        this.diarySequence = diarySequence;
        EventAPI = new DiaryEventAPI();
        seededNumberGenerator = new SeededNumberGenerator(seed);
    }

    public virtual AbstractDiaryEventBehaviour Clone()
    {
        // MemberwiseClone copies references, so the clone shares eventMessages, the button list
        // and the generator with the original.
        AbstractDiaryEventBehaviour clone = (AbstractDiaryEventBehaviour)this.MemberwiseClone(); // Shallow copy
        return clone;
    }

    protected async Task ShowText(LocalizedString text)
    {
        // Freezes the buttons of the previous choice before new text appears below them.
        BlockLatestButtonChoices();

        GameObject textBlock = DiaryEventManager.Instance.AddTextBlock(text, calculatedTextSizeMultiplier);
        var tmp = textBlock.GetComponent<TextMeshProUGUI>();
        tmp.alpha = 0f;
        SoundsManager.PlaySound(SoundsManager.SoundsHolder.diaryTextAppear);
        
        // Awaiting the 0.25 s fade makes consecutive messages appear one after another.
        await tmp
            .DOFade(1, 0.25f)
            .From(0.0f)
            .AsyncWaitForCompletion();
    }


    protected async Task<int> RequestPlayerChoice(params DiaryChoice[] choices)
    {
        BlockLatestButtonChoices();
        spawnedButtonChoices = new List<GameObject>();
        completeSelectionTask = new TaskCompletionSource<int>();
        for (int i = 0; i < choices.Length; i++)
        {
            // Copied into a local so each button's callback keeps its own index rather than the
            // loop variable.
            int index = i;
            spawnedButtonChoices.Add(DiaryEventManager.Instance.AddButtonChoice(choices[i].ChoiceText, () => SelectChoice(index)));
        }

        // Play animation on buttons
        foreach (var button in spawnedButtonChoices)
        {
            var buttonCanvasGroup = button.GetComponent<CanvasGroup>();
            // The 0.5 s fade is not awaited; the method goes straight on to waiting for a click.
            buttonCanvasGroup.DOFade(1f, 0.5f).From(0.0f);
        }

        // Without a mouse, focus goes to the first button so it can be picked with other input.
        if (!InputManager.Instance.IsUsingMouse && spawnedButtonChoices.Count > 0)
        {
            InputManager.SelectGameObject(spawnedButtonChoices[0]);
        }

        // Wait for the player to choose an option
        return await completeSelectionTask.Task;
    }

    protected async Task<int> RepeatLastPlayerChoice()
    {
        // No buttons are spawned; the existing ones resolve this new task when clicked.
        completeSelectionTask = new TaskCompletionSource<int>();
        // Wait for the player to choose an option
        return await completeSelectionTask.Task;
    }

    protected void BlockLatestButtonChoices()
    {
        // Only acts after a click, and it clears the list so the same buttons are not marked
        // twice.
        if (latestSelectedChoice != -1 && spawnedButtonChoices != null && spawnedButtonChoices.Count > 0)
        {
            SetChosenStateOnButton(spawnedButtonChoices[latestSelectedChoice], spawnedButtonChoices.ToArray());
            spawnedButtonChoices.Clear();
            latestSelectedChoice = -1;
        }
    }
    
    private void SelectChoice(int index)
    {
        latestSelectedChoice = index;
        completeSelectionTask.SetResult(index);
    }

    protected async Task CompleteEvent()
    {
        // Achievements are refreshed after the text is hidden and before the next event is loaded.
        await ClearTextBlocks();
        foreach (var creature in RunManager.Instance.PlayerCreatures)
        {
            // Refreshes achievements (diary fight can grant new ones)
            creature.RefreshAchievements();
        }
        Debug.Log("Completing diary event: " + diarySequence.eventData.EventName);
        DiaryProgressionManager.Instance.LoadNextEvent();
    }

    protected async Task ClearTextBlocks()
    {
        BlockLatestButtonChoices();
        // Waits 250 ms, ignoring time scale, before hiding the event.
        await UniTask.Delay(250, true);
        await DiaryEventManager.Instance.HideCurrentEvent();
    }

    private void SetChosenStateOnButton(GameObject button, GameObject[] otherButtons)
    {
        button.GetComponent<ButtonAppearanceManager>().SetState(ButtonAppearanceManager.State.Chosen);
        foreach (var otherButton in otherButtons)
        {
            if (otherButton != button)
            {
                otherButton.GetComponent<ButtonAppearanceManager>().SetState(ButtonAppearanceManager.State.Discarded);
            }
        }
    }
    
    
    public virtual Sprite GetEventIllustration()
    {
        return diarySequence.eventData.Illustration;
    }
    
    public async UniTask PlayEvent()
    {
        ComputeTextSizeMultiplier();
        await PlayEventInternal();
    }
    
    /**
     * Compute the text size multiplier based on the number of characters in the event messages.
     * This will allow the text to fit in the diary's text field even with huge paragraphs.
     */
    private void ComputeTextSizeMultiplier()
    {
        // Any character in the CJK Unified Ideographs block U+4E00 to U+9FFF, in any message,
        // switches to the lower 170 character budget.
        bool isChinese = eventMessages.Any(msg => msg.GetLocalizedString().Any(c => c >= 0x4E00 && c <= 0x9FFF));
        int maxNumberOfCharacters = 300;
        if (isChinese)
        {
            maxNumberOfCharacters = 170;
        }
        int numberOfCharacters = eventMessages.Sum(msg => msg.GetLocalizedString().Length);
        // Each break between messages counts as 40 characters, so a single message adds nothing.
        numberOfCharacters += (eventMessages.Count - 1) * 40;
        if (numberOfCharacters > maxNumberOfCharacters)
        {
            // Example: three English messages totalling 300 characters count as 380, and 300/380 ≈
            // 0.79 is clamped to 0.93; above 450 the floor drops to 0.85, e.g. a count of 500
            // gives 0.6, clamped to 0.85. Chinese text is never shrunk below 0.93.
            calculatedTextSizeMultiplier = Mathf.Clamp((float)maxNumberOfCharacters / numberOfCharacters, 0.93f, 1f);
            if (!isChinese && numberOfCharacters > 450)
            {
                calculatedTextSizeMultiplier = Mathf.Clamp((float)maxNumberOfCharacters / numberOfCharacters,  0.85f, 1f);
            }
        }
        else
        {
            calculatedTextSizeMultiplier = 1f;
        }
    }

    protected void SetLocalizedStringVariable(LocalizedString localizedString, string variableName, string variableValue)
    {
        EffectsAPI.SetLocalizedStringVariable(localizedString, variableName, variableValue);
    }

    protected async UniTask<T> RequestObligatoryCardChoice<T>(CardSelectionMenu.MenuSettings menuSettings, List<T> itemsToChoose) where T : CardInstance
    {
        // Loops until a card is picked and the yes/no warning is accepted; there is no other way
        // out.
        T selectedItem = null;
        while (selectedItem == null)
        {
            await UniTask.NextFrame();
            List<T> selectedItems = await EventAPI.AskForCardSelection(itemsToChoose, 
                menuSettings
            );
            selectedItem = selectedItems.FirstOrDefault();
            if (selectedItem != null)
            {
                bool accepted = await WindowManager.DisplayYesNoWarning(ConstantsManager.BattleConfig.genericWarning);
                if (!accepted)
                {
                    selectedItem = null;
                }
            }

            if (selectedItem == null)
            {
                // After a cancel or a refusal, waits for the player to click a choice button again
                // before reopening the menu.
                await RepeatLastPlayerChoice();
            }
        }

        return selectedItem;
    }


    /// <summary>
    /// Defaults to 1; subclasses can override it.
    /// </summary>
    public virtual float GetWeightMultiplier()
    {
        return 1.0f;
    }
}
