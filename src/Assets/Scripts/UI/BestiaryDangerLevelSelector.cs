/*
 * Drives one bestiary section header: a count of discovered creatures against the total and, for
 * danger-level sections, a title built from star sprites and the level's localized name.
 * DisplayType chooses the group that is counted: one danger level, every creature, bosses or
 * special creatures. GetCurrentNumber takes its discovered counts from UnlockablesManager.
 * GetMaxNumber counts totals here over the creature index and skips banned creatures.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public class BestiaryDangerLevelSelector : AbstractDiarySelector {


	public enum DisplayType {
		DangerLevel,
		Total,
		Bosses,
		Special
	}
	public DisplayType displayType;
	/// <summary>
	/// Read only when displayType is DangerLevel. SetDangerLevel only stores the value, so the
	/// title changes on the next RefreshDisplay.
	/// </summary>
	public int displayedDangerLevel = 1;
	List<LocalizedString> DangerLevels => ConstantsManager.BattleConfig.dangerLevels;


	/// <summary>
	/// API
	/// </summary>

	public void SetDangerLevel(int dangerLevel) {
		this.displayedDangerLevel = dangerLevel;
	}

	/// <summary>
	/// Display
	/// </summary>

	protected override void RefreshDisplay() {
		base.RefreshDisplay();

		// Only DangerLevel sections overwrite the title in this override.
		if (displayType == DisplayType.DangerLevel) {
			selectorTitle.text = GetDangerLevelString();
		} 
	}

	string GetDangerLevelString() {
		int dangerLevelValue = displayedDangerLevel;
		// The TextMeshPro cspace tag tightens character spacing so the stars sit close together.
		// Example: level 2 gives two danger_star sprites, a space and the localized name of list
		// entry 2, and a level outside the list gives "???".
		string dangerLevel = "<cspace=-0.5em>";
		for (int i = 0; i < dangerLevelValue; i++) {
			dangerLevel += "<sprite name=danger_star>";
		}
		dangerLevel += "</cspace>";
		if (dangerLevelValue >= DangerLevels.Count || dangerLevelValue < 0) {
			return "???";
		}
		dangerLevel += " " + DangerLevels[dangerLevelValue].GetLocalizedString();
		return dangerLevel;
	}


	/// <summary>
	/// Logic
	/// </summary>

	int GetNumberOfCreaturesOfDangerLevel(int dangerLevel) {
		int number = 0;
		foreach (var creature in ConstantsManager.CreatureIndex.objectList.Values) {
			if (creature.isBanned) continue;
			// Per-level counts include only Regular creatures, so bosses and specials are never
			// counted under a danger level.
			if (creature.BestiaryCategory != BestiaryManager.BestiaryCategory.Regular) continue;
			if (creature.DangerLevel != dangerLevel) continue;
			number++;
		}
		return number;
	}

	int GetNumberOfCreaturesOfCategory(BestiaryManager.BestiaryCategory category) {
		int number = 0;
		foreach (var creature in ConstantsManager.CreatureIndex.objectList.Values) {
			if (creature.isBanned) continue;
			if (creature.BestiaryCategory != category) continue;
			number++;
		}
		return number;
	}

	int GetTotalNumberOfCreatures() {

		// Only levels 1 to 4 are summed, so a regular creature at level 0 or above 4 adds nothing
		// to the total.
		return GetNumberOfCreaturesOfDangerLevel(1) +
		GetNumberOfCreaturesOfDangerLevel(2) +
		GetNumberOfCreaturesOfDangerLevel(3) +
		GetNumberOfCreaturesOfDangerLevel(4) +
		GetMaxNumberOfBossCreatures() +
		GetMaxNumberOfSpecialCreatures();
	}

	int GetNumberOfDiscoveredCreatures(int dangerLevel) {
		if (displayType == DisplayType.Total) {
			return UnlockablesManager.GetTotalNumberOfDiscoveredCreatures();
		}
		return UnlockablesManager.GetNumberOfDiscoveredCreaturesByDangerLevel(dangerLevel);
	}

	/// <summary>
	/// The branches follow the same order as GetMaxNumber, so the current and maximum counts always
	/// describe the same group.
	/// </summary>
	protected override int GetCurrentNumber() {
		if (displayType == DisplayType.Total) {
			return UnlockablesManager.GetTotalNumberOfDiscoveredCreatures();
		}
		if (displayType == DisplayType.Bosses) {
			return UnlockablesManager.GetNumberOfDiscoveredCreaturesByCategory(BestiaryManager.BestiaryCategory.Boss);
		}
		if (displayType == DisplayType.Special) {
			return UnlockablesManager.GetNumberOfDiscoveredCreaturesByCategory(BestiaryManager.BestiaryCategory.Special);
		}
		return UnlockablesManager.GetNumberOfDiscoveredCreaturesByDangerLevel(displayedDangerLevel);
	}

	protected override int GetMaxNumber() {
		if (displayType == DisplayType.Total) {
			return GetTotalNumberOfCreatures();
		}
		if (displayType == DisplayType.Bosses) {
			return GetMaxNumberOfBossCreatures();
		}
		if (displayType == DisplayType.Special) {
			return GetMaxNumberOfSpecialCreatures();
		}
		// The fallback for DangerLevel sections counts creatures at displayedDangerLevel.
		return GetNumberOfCreaturesOfDangerLevel(displayedDangerLevel);
	}

	int GetMaxNumberOfBossCreatures() {
		return GetNumberOfCreaturesOfCategory(BestiaryManager.BestiaryCategory.Boss);
	}

	int GetMaxNumberOfSpecialCreatures() {
		return GetNumberOfCreaturesOfCategory(BestiaryManager.BestiaryCategory.Special);
	}


}
