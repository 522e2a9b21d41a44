/*
 * Shows one creature as a small card with its name, illustration layers tinted by discovery state,
 * a tape and frame sprite, a slight tilt and a star display, and it can zoom the card in and out.
 * SetCreature copies the creature's discovery status into a local state and forces it to
 * Undiscovered for creatures banned in the demo. It then moves the tape, redraws the card and
 * picks the frame, and each of these display steps reads that local state rather than the
 * creature's own status. Zoom and Unzoom tween the scale and raise or restore the parent canvas
 * sorting order, and OnDisable snaps both back.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BestiaryCreatureProfile : MonoBehaviour {

	public enum DiscoveryStatus {
		Discovered,
		Seen,
		Undiscovered
	}
	
	[SerializeField] private TextMeshProUGUI creatureName;
	[SerializeField] private CardIllustrationDisplayer illustrationDisplayer;
	[SerializeField] private Image tape;
	[SerializeField] private List<Sprite> tapes = new List<Sprite>();
	[SerializeField] private Image frame;
	[SerializeField] private List<Sprite> frames = new List<Sprite>();
	/// <summary>
	/// Local status read by the display methods. It can differ from the creature's own status when
	/// the demo rule forces Undiscovered.
	/// </summary>
	[SerializeField] BestiaryCreatureProfile.DiscoveryStatus discoveryState = DiscoveryStatus.Undiscovered;
	Color CreatureUnseenSilouhette => ConstantsManager.BattleConfig.creatureUnseenSilouhetteColor;
	Color BackgroundUnseenSilouhette => ConstantsManager.BattleConfig.backgroundUnseenSilouhetteColor;
	[SerializeField] BestiaryStar bestiaryStar;
	public CreatureScriptableObject Creature { get {return creature; } }
	public float zoomDuration = 0.2f;
	public float unzoomDuration = 0.25f;
	public float zoomScale = 1.2f;
	public float tapeScale = 1f;
	[SerializeField] private TextMeshProUGUI notInDemoText;
	private CreatureScriptableObject creature;
	private RectTransform rectTransform;
	private Canvas parentCanvas;
	/// <summary>
	/// Uniform scale taken from the X axis in Awake. Unzoom tweens back to it, and OnDisable
	/// applies it to all three axes.
	/// </summary>
	private float initialScale;
	private Vector2 initialTapePosition;

	/// <summary>
	/// Lifecycle
	/// </summary>

	protected void Awake() {
		rectTransform = GetComponent<RectTransform>();
		initialScale = rectTransform.localScale.x;
	}

	protected void Start() {
		initialTapePosition = tape.rectTransform.anchoredPosition;
		parentCanvas = GetComponentInParent<Canvas>();
	}

	void SetRandomTape() {
		// This uses Unity's unseeded random, not the seeded generator. The int overloads exclude
		// the maximum, so X shifts by -29..28 and Y by -1 or 0 from the cached position.
		tape.rectTransform.anchoredPosition = initialTapePosition + 
			new Vector2(UnityEngine.Random.Range(-29, 29), UnityEngine.Random.Range(-1, 1));
		// GetRandomTapeXScale returns 1 or -1, so the tape may be mirrored horizontally before
		// tapeScale is applied.
		tape.rectTransform.localScale = new Vector3(GetRandomTapeXScale(), 1, 1) * tapeScale;
		tape.sprite = GetRandomTape();
	}

	/// <summary>
	/// Public API
	/// </summary>

	public void SetCreature(CreatureScriptableObject creature) {
		this.creature = creature;
		// Covers SetCreature running before Start has cached the tape position.
		if (initialTapePosition == Vector2.zero) {
			initialTapePosition = tape.rectTransform.anchoredPosition;
		}
		discoveryState = creature.DiscoveryStatus;
		// The override changes only this card's local state; the creature's own status is left as
		// it is.
		if (IsNotInDemo()) {
			discoveryState = DiscoveryStatus.Undiscovered;
		}
		SetRandomTape();
		RefreshDisplay();
		frame.sprite = GetRandomFrame();
		bestiaryStar.SetCreature(creature);
	}

	public void Zoom() {
		// Falls back to the current X scale if initialScale is still zero.
		if (initialScale == 0) {
			initialScale = rectTransform.localScale.x;
		}
		// Any running scale tween is killed first so that zoom and unzoom never drive localScale
		// at the same time.
		rectTransform.DOKill();
		// SetUpdate(true) runs the tween on unscaled time, so it still animates while
		// Time.timeScale is zero. Ease.OutBack overshoots slightly before it settles at zoomScale.
		rectTransform.DOScale(zoomScale, zoomDuration).SetEase(Ease.OutBack).SetUpdate(true);
		if (parentCanvas != null) {
			// Overriding sorting with order 12 draws the zoomed card above canvases that OnUnzoom
			// has reset to 11.
			parentCanvas.overrideSorting = true;
			parentCanvas.sortingOrder = 12;
		}
	}

	public void Unzoom() {
		rectTransform.DOKill();
		rectTransform.DOScale(initialScale, unzoomDuration).SetUpdate(true);
		// Sorting is restored at once, while the scale tween is still shrinking the card.
		OnUnzoom();
	}

	private void OnUnzoom() {
		if (parentCanvas != null) {
			parentCanvas.overrideSorting = false;
			parentCanvas.sortingOrder = 11;
		}
	}

	/// <summary>
	/// Display
	/// </summary>

	void RefreshDisplay() {
		UpdateCreatureName();
		UpdateDemoText();
		UpdateIllustration();
		// SetCreature can run before Awake has cached the RectTransform, so it is fetched here if
		// it is still missing.
		if (rectTransform == null) {
			rectTransform = GetComponent<RectTransform>();
		}
		rectTransform.localEulerAngles = new Vector3(0, 0, GetRandomZRotation());
	}

	bool IsNotInDemo() {
		// Both conditions must hold, so the ban list has no effect outside the demo build.
		return ConstantsManager.DemoConfig.IsDemoVersion && ConstantsManager.IsCreatureBannedInDemo(creature);
	}

	void UpdateIllustration() {
		var background = new OffsetedIllustration(creature.BackgroundIllustration);
		var creatureIllustration = new OffsetedIllustration(creature.CreatureIllustration);
		
		if (creature.CardType == CreatureScriptableObject.CreatureCardType.Fullscreen) {
			// Fullscreen cards move both layers down by the same 49 units, which keeps the
			// background and the creature aligned.
			background.offset.position += new Vector2(0f, -49f);
			creatureIllustration.offset.position += new Vector2(0f, -49f);
		}

		CardIllustrationDisplayer.LoadOffsetedIllustration(illustrationDisplayer.BackgroundImage, background);
		CardIllustrationDisplayer.LoadOffsetedIllustration(illustrationDisplayer.illustrationImage, creatureIllustration);
		
		// Undiscovered blacks out both layers and Seen uses the configured silhouette colours.
		// Discovered uses white, which leaves the sprites untinted.
		if (discoveryState == DiscoveryStatus.Undiscovered) {
			illustrationDisplayer.illustrationImage.color = Color.black;
			illustrationDisplayer.BackgroundImage.color = Color.black;
		} else {
			illustrationDisplayer.illustrationImage.color = discoveryState == DiscoveryStatus.Discovered ? Color.white : CreatureUnseenSilouhette;
			illustrationDisplayer.BackgroundImage.color = discoveryState == DiscoveryStatus.Discovered ? Color.white : BackgroundUnseenSilouhette;
		}
	}

	void UpdateCreatureName() {
		if (discoveryState == DiscoveryStatus.Undiscovered) {
			creatureName.text = "???";
			return;
		}
		creatureName.text = creature.CreatureName;
	}

	void UpdateDemoText() {
		notInDemoText.gameObject.SetActive(IsNotInDemo());
	}

	/// <summary>
	/// Rotation, seamless transition
	/// </summary>

	float GetRandomZRotation() {
		float minAngle = -3;
		float maxAngle = 3;
		// The tilt, tape, frame and X-scale picks are all seeded from the asset name alone, so
		// they share one seed string. The tilt passed as bounds is -3 to 3 degrees.
		SeededNumberGenerator generator = new SeededNumberGenerator(creature.name);
		return generator.GetRandomFloat(minAngle, maxAngle);
	}

	Sprite GetRandomTape() {
		SeededNumberGenerator generator = new SeededNumberGenerator(creature.name);
		return tapes[generator.GetRandomInt(0, tapes.Count)];
	}

	Sprite GetRandomFrame() {
		SeededNumberGenerator generator = new SeededNumberGenerator(creature.name);
		return frames[generator.GetRandomInt(0, frames.Count)];
	}

	int GetRandomTapeXScale() {
		SeededNumberGenerator generator = new SeededNumberGenerator(creature.name);
		return generator.GetRandomInt(0, 1) == 0 ? 1 : -1;
	}

	
    private void OnDisable() {
        // Snaps straight to initialScale without a tween and drops the sorting override, so a card
        // disabled while zoomed comes back at its normal size and order.
        rectTransform.localScale = new Vector3(initialScale, initialScale, initialScale);
		OnUnzoom();
    }
}
