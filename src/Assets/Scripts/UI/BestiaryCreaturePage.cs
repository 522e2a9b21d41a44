/*
 * Fills one bestiary page from a CreatureScriptableObject and opens or closes it. SetCreature is
 * the entry point: it stores the creature, places the two tapes and the name tag with offsets and
 * angles drawn from generators seeded by the creature asset's name, and then RefreshDisplay writes
 * every text, the sketch and the fun fact and passes the creature to the profile card. Each field
 * is chosen from the creature's discovery status: Undiscovered hides most details and Seen shows
 * only some of them. Start must run before SetCreature because tape placement adds offsets to
 * positions cached there.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;

public class BestiaryCreaturePage : MonoBehaviour {

	public enum TextPosition {
		Top,
		Middle,
		Bottom
	}
	
	/// <summary>
	/// Set only by SetCreature; every display and seed method reads it, so none of them may run
	/// before a creature is assigned.
	/// </summary>
	private CreatureScriptableObject displayedCreature;
	[SerializeField] private RectTransform creaturePage;
	// Informations
	[SerializeField] private TextMeshProUGUI creatureName;
	[SerializeField] private TextMeshProUGUI creatureDangerLevel;
	[SerializeField] private TextMeshProUGUI creatureDepth;
	[SerializeField] private TextMeshProUGUI creatureHabitat;
	[SerializeField] private TextMeshProUGUI creatureDescriptionTop;
	[SerializeField] private TextMeshProUGUI creatureDescriptionMiddle;
	[SerializeField] private TextMeshProUGUI creatureDescriptionBottom;
	[SerializeField] private TextMeshProUGUI funFact;
	/// <summary>
	/// Pool the tape sprites are picked from by index, so it needs at least one sprite or the list
	/// indexer throws.
	/// </summary>
	[SerializeField] private List<Sprite> tapes = new List<Sprite>();
	[SerializeField] private RectTransform nameTag;
	[SerializeField] private Image sketch;

	// Tapes
	[SerializeField] private Image leftTape;
	/// <summary>
	/// Layout position captured in Start. Random Y offsets are added to this base rather than to
	/// the current position, so repeated SetCreature calls do not accumulate.
	/// </summary>
	private Vector2 leftTapeInitialPosition;
	[SerializeField] private Image rightTape;
	private Vector2 rightTapeInitialPosition;

	//Sub displays
	[SerializeField] BestiaryCreatureProfile profile;

	// Localization strings
	[SerializeField] private LocalizedString habitatString;
	[SerializeField] private LocalizedString depthString;
	[SerializeField] private LocalizedString dangerLevelString;
	[SerializeField] private LocalizedString seenDescription;
	[SerializeField] private LocalizedString funFactString;
	[SerializeField] private LocalizedString lockedFunFactString;
	/// <summary>
	/// Taken from the same GameObject in Start and used only to shake the book when the page opens
	/// or closes.
	/// </summary>
	private PauseMenuManager pauseMenuManager;

	/// <summary>
	/// Lifecycle
	/// </summary>

	void Start() {
		pauseMenuManager = GetComponent<PauseMenuManager>();
		leftTapeInitialPosition = leftTape.rectTransform.anchoredPosition;
		rightTapeInitialPosition = rightTape.rectTransform.anchoredPosition;
	}


	/// <summary>
	/// API
	/// </summary>

	public bool IsOpen { get { 
		// The page counts as open when its own object is active, whatever the state of its
		// parents.
		return creaturePage.gameObject.activeSelf; 
	} }

	public void OpenCreaturePage() {
		creaturePage.gameObject.SetActive(true);
		pauseMenuManager.ShakeBook();
	}

	public void CloseCreaturePage() {
		// The guard stops the shake from playing when the page is already closed; OpenCreaturePage
		// has no such guard and shakes on every call.
		if (!IsOpen) return;
		creaturePage.gameObject.SetActive(false);
		
		pauseMenuManager.ShakeBook();
	}

	public void SetCreature(CreatureScriptableObject creature) {
		displayedCreature = creature;
		// Inside SetRandomTape the left tape gets index 0 and the right tape 1, so each gets its
		// own seed string.
		SetRandomTape(leftTape);
		SetRandomTape(rightTape);
		RotateNameTagRandomly();
		RefreshDisplay();
	}

	/// <summary>
	/// Display
	/// </summary>
	
	void RefreshDisplay() {
		creatureName.text = GetCreatureName();

		int dangerLevel = displayedCreature.DangerLevel;
		List<LocalizedString> dangerLevels = ConstantsManager.BattleConfig.dangerLevels;
		// DangerLevel is used directly as an index into the configured list, so it must lie in
		// 0..Count-1. The level's localized name fills the danger_level variable before the outer
		// string is resolved.
		EffectsAPI.SetLocalizedStringVariable(dangerLevelString, "danger_level", dangerLevels[dangerLevel].GetLocalizedString());
		creatureDangerLevel.text = dangerLevelString.GetLocalizedString();

		if (displayedCreature.DiscoveryStatus == BestiaryCreatureProfile.DiscoveryStatus.Discovered) {
			// Only Discovered creatures reveal depth. Seen and Undiscovered both set an empty
			// value, which still replaces the depth left from the previous creature.
			EffectsAPI.SetLocalizedStringVariable(depthString, "depth", GetCreatureDepthRange());
		}
		else {
			EffectsAPI.SetLocalizedStringVariable(depthString, "depth", "");
		}
		creatureDepth.text = depthString.GetLocalizedString();
		// Any exception from reading or localizing the habitat falls back to "???" so the habitat
		// line is still filled.
		try {
			if (displayedCreature.DiscoveryStatus == BestiaryCreatureProfile.DiscoveryStatus.Discovered) {
				EffectsAPI.SetLocalizedStringVariable(habitatString, "habitat", displayedCreature.Habitat.GetLocalizedString());
			}
			else {
				EffectsAPI.SetLocalizedStringVariable(habitatString, "habitat", "");
			}
		}
		catch {
			EffectsAPI.SetLocalizedStringVariable(habitatString, "habitat", "???");
		}
		creatureHabitat.text = habitatString.GetLocalizedString();

		SetDescription();
		profile.SetCreature(displayedCreature);

		// The sprite is replaced only when one exists; otherwise the previous sprite stays, but
		// the next statement hides the sketch object.
		if (displayedCreature.Sketch != null) {
			sketch.sprite = displayedCreature.Sketch;
		}
		
		sketch.gameObject.SetActive(
			displayedCreature.Sketch != null &&
			displayedCreature.DiscoveryStatus == BestiaryCreatureProfile.DiscoveryStatus.Discovered);
		SetFunFact();
	}

	TextPosition GetTextPosition() {
		// Seen and Undiscovered pages always centre the text, ignoring the creature's own
		// TextPosition.
		if (displayedCreature.DiscoveryStatus != BestiaryCreatureProfile.DiscoveryStatus.Discovered) {
			return TextPosition.Middle;
		}
		return displayedCreature.TextPosition;
	}

	string GetCreatureName() {
		// Only Undiscovered hides the name; a Seen creature shows its real name.
		if (displayedCreature.DiscoveryStatus == BestiaryCreatureProfile.DiscoveryStatus.Undiscovered) {
			return "???";
		}
		return displayedCreature.CreatureName;
	}

	void SetDescription() {
		// Exactly one of the three labels is active. All three receive the same text, so whichever
		// label is active shows the current description.
		creatureDescriptionTop.gameObject.SetActive(GetTextPosition() == TextPosition.Top);
		creatureDescriptionMiddle.gameObject.SetActive(GetTextPosition() == TextPosition.Middle);
		creatureDescriptionBottom.gameObject.SetActive(GetTextPosition() == TextPosition.Bottom);

		string description = GetCreatureDescription();
		creatureDescriptionTop.text = description;
		creatureDescriptionMiddle.text = description;
		creatureDescriptionBottom.text = description;
	}

	void SetFunFact() {
		try {
			// Any value other than -1 from the victory lookup unlocks the fun fact, and -1 shows
			// the locked text. If either path throws, the label is emptied.
			if (UnlockablesManager.GetCreatureVictoryHighestDifficultyLevel(displayedCreature) != -1) {
				EffectsAPI.SetLocalizedStringVariable(funFactString, "fun_fact", displayedCreature.FunFact);
				funFact.text = funFactString.GetLocalizedString();
				
			}
			else {
				funFact.text = lockedFunFactString.GetLocalizedString();
			}
		}
		catch {
			funFact.text = "";
		}
		// Undiscovered creatures hide the fun fact entirely, whatever text was set above.
		funFact.gameObject.SetActive(!(displayedCreature.DiscoveryStatus == BestiaryCreatureProfile.DiscoveryStatus.Undiscovered));
	}

	void SetRandomTape(Image tape) {
		// Index 0 goes to the left tape and 1 to any other image. The same index seeds the offset,
		// the rotation and the sprite.
		int tapeIndex = (tape == leftTape) ? 0 : 1;
		// Example: an offset of 25 puts the left tape at its Start position plus (0, 25). The
		// offset comes from GetRandomInt(0, 40).
		tape.rectTransform.anchoredPosition = (tape == leftTape) ? 
			leftTapeInitialPosition + new Vector2(0, GetRandomTapeYOffset(tapeIndex)) : 
			rightTapeInitialPosition + new Vector2(0, GetRandomTapeYOffset(tapeIndex));
		tape.rectTransform.localEulerAngles = new Vector3(0, 0, GetRandomZRotation(tapeIndex));
		tape.sprite = GetRandomTape(tapeIndex);
	}

	void RotateNameTagRandomly() {
		// Seed suffix 99 keeps the name tag's seed string distinct from the tapes' "0" and "1".
		nameTag.localEulerAngles = new Vector3(0, 0, GetRandomZRotation(99));
	}

	/// <summary>
	/// Utils
	/// </summary>

	string GetCreatureDescription() {
		try {
			// A status not listed below, or an exception from localization, ends at the empty
			// string after the try.
			switch (displayedCreature.DiscoveryStatus)
			{
				case BestiaryCreatureProfile.DiscoveryStatus.Discovered:
					return displayedCreature.Description.GetLocalizedString();
				case BestiaryCreatureProfile.DiscoveryStatus.Undiscovered:
					return "";
				case BestiaryCreatureProfile.DiscoveryStatus.Seen:
					return seenDescription.GetLocalizedString();
			}
		}
		catch {}
		return "";
	}

	string GetCreatureDepthRange() {
		// Example: a DepthRange of (200, 450) gives "200m - 450m". A custom range replaces this
		// with its own localized text.
		if (displayedCreature.UseCustomDepthRange) {
			return displayedCreature.CustomDepthRange.GetLocalizedString();
		}
		return $"{displayedCreature.DepthRange.x}m - {displayedCreature.DepthRange.y}m";
	}

	float GetRandomZRotation(int tapeIndex) {
		float minAngle = -2;
		float maxAngle = 2;
		// Each call builds a new generator from the asset name plus the index, so this class keeps
		// no random state between calls. The tilt passed as bounds is -2 to 2 degrees.
		SeededNumberGenerator generator = new SeededNumberGenerator(displayedCreature.name + tapeIndex.ToString());
		return generator.GetRandomFloat(minAngle, maxAngle);
	}

	Sprite GetRandomTape(int tapeIndex) {
		SeededNumberGenerator generator = new SeededNumberGenerator(displayedCreature.name + tapeIndex.ToString());
		return tapes[generator.GetRandomInt(0, tapes.Count)];
	}

	int GetRandomTapeYOffset(int tapeIndex) {
		SeededNumberGenerator generator = new SeededNumberGenerator(displayedCreature.name + tapeIndex.ToString());
		return generator.GetRandomInt(0, 40);
	}

}
