/*
 * Plays a scripted tutorial diary event: it shows each configured message, waits for the single
 * fight choice, blocks further clicks and can show an info popup. A normal step may replace the
 * player's deck and items, then starts the configured battle against fresh enemy instances. The
 * final step marks the tutorial as completed, resets the run with the first-run deck, saves, and
 * reloads progress behind a fade.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class TutorialDiaryEvent : AbstractDiaryEventBehaviour
{
    public List<CreatureScriptableObject> enemyCreatures = new List<CreatureScriptableObject>();
    public List<CreatureScriptableObject> playerCreatures = new List<CreatureScriptableObject>();
	public List<ItemScriptableObject> playerItems = new List<ItemScriptableObject>();
	public List<CreatureScriptableObject> firstRunDeck = new List<CreatureScriptableObject>();
	
	
	public UnityEngine.Localization.LocalizedString fightChoice;
	public BiomeEncounterScriptableObject battle;
	public bool forcePlayerDeck;
	public bool forcePlayerItems;
	public bool isFinalTutorial; // will skip the battle and go straight to the end
	public bool showInfoPanel;
	public UnityEngine.Localization.LocalizedString infoPanelText;
	
	
	protected override async Cysharp.Threading.Tasks.UniTask PlayEventInternal()
	{
        foreach (var message in eventMessages)
			await ShowText(message);
		// Only one option is offered, so this waits for the player to press it before continuing.
		await RequestPlayerChoice(new DiaryChoice[] { new DiaryChoice(fightChoice) });
		
		BlockLatestButtonChoices();

		if (showInfoPanel)
			await WindowManager.DisplayOkInformation(infoPanelText);
		
		// CompleteTutorial is async void, so this method finishes without waiting for the reload
		// and fades.
		if (isFinalTutorial)
			CompleteTutorial();
		else
			StartBattle();
	}
	
	
	private void StartBattle()
	{
		// base composable setup
		List<CreatureInstance> enemyCreaturesInstances = new List<CreatureInstance>();
		foreach (CreatureScriptableObject creature in enemyCreatures)
			enemyCreaturesInstances.Add(new CreatureInstance(creature));
		
		// Deck and items are forced before the encounter starts so the battle uses them.
		ForcePlayerDeck();
		ForcePlayerItems();
		DiaryProgressionManager.Instance.StartSpecificEncounter(enemyCreaturesInstances, 
			new List<PlayerState.BossPhase>(), battle);
	}
	
	private async void CompleteTutorial()
	{
		// The flag is set and the run save deleted before the new deck is built and saved to disk.
		SaveManager.SetGlobalValue("TutorialCompleted", true);
		SaveManager.DeleteRunSave();
		DiaryProgressionManager.Instance.currentEncounterIndex = 0;
		
		RunManager.Instance.GenerateStartingDeck();
		// Whatever creatures GenerateStartingDeck put in the deck are replaced by new instances of
		// firstRunDeck.
		RunManager.Instance.PlayerCreatures = new List<CreatureInstance>();
		foreach (CreatureScriptableObject _creatureData in firstRunDeck)
			RunManager.Instance.PlayerCreatures.Add(new CreatureInstance(_creatureData));
		RunManager.Instance.RefreshUnlockedBestiaryCreaturesBasedOnDeck();
		SaveManager.SaveToDisk();
		
		await DiaryEventManager.Instance.HideCurrentEvent();
		// Progress is loaded while the screen is faded in, then a 250 ms pause runs before the
		// fade is removed and faded out.
		var fade = await FadeManager.FadeIn(0.25f);
		DiaryProgressionManager.Instance.LoadSavedProgress();
		await Cysharp.Threading.Tasks.UniTask.Delay(250);
		FadeManager.DestroyFade(fade);
		await FadeManager.FadeOut(0.25f);
	}
	
	private void ForcePlayerDeck()
	{
		if (!forcePlayerDeck)
			return;
		// Builds new instances each time, so earlier deck instances are not reused.
		List<CreatureInstance> forcedCreatures = new List<CreatureInstance>();
		foreach (CreatureScriptableObject creature in playerCreatures)
			forcedCreatures.Add(new CreatureInstance(creature));
		RunManager.Instance.PlayerCreatures = forcedCreatures;
	}
	
	private void ForcePlayerItems()
	{
		if (!forcePlayerItems)
			return;
		List<ItemInstance> forcedItems = new List<ItemInstance>();
		foreach (ItemScriptableObject item in playerItems)
			forcedItems.Add(new ItemInstance(item));
		RunManager.Instance.PlayerItems = forcedItems;
	}
}
