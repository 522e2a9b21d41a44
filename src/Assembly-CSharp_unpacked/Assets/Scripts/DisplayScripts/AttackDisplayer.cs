/*
 * Shows one creature attack as a UI row with its name, description, remaining uses, damage number
 * and a row of sword icons, and sets how the attack button reacts to the pointer. DisplayAttack is
 * the entry point. It stores the attack, refreshes the texts, rebuilds the icons (which also
 * updates the base, bonus and malus fields that the damage number sums), squeezes the icon spacing
 * if the row is too wide, and then applies a button state only when it has changed. Awake must run
 * first, because it caches the template icon's width and the initial layout spacing that the width
 * math uses. Confirmation and selection feedback use DOTween tweens, which are killed when a new
 * one starts and on destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DisplayScripts
{
	public class AttackDisplayer : MonoBehaviour
	{
		/// <summary>
		/// PlayerUsable accepts clicks, Blocked stops raycasts, and Unusable stays raycast-visible
		/// but passes clicks down. None is only the starting value.
		/// </summary>
		private enum AttackButtonState
		{
			PlayerUsable,
			Blocked,
			Unusable,
			None
		}

		public TextMeshProUGUI attackName;

		public TextMeshProUGUI attackDamageNumber;

		public TextMeshProUGUI namePowerSeparator;

		public TextMeshProUGUI attackDescription;

		public TextMeshProUGUI numberOfUses;

		public BetterButton attackButton;

		public Image confirmationIndicator;

		public Image selectionIndicator;

		public Image attackBox;

		public RectTransform nameBox;

		public Transform powerIconsParent;

		public HorizontalLayoutGroup powerIconsLayoutGroup;

		public int fullIconModulo = 5;

		public Sprite normalSword;

		public Sprite bonusSword;

		public Sprite statusMove;

		public KeywordInfoManager keywordInfoManager;

		[Header("Not Selectable transition")]
		public ColorBlock notSelectableTransition;

		[Header("Selectable transition")]
		public SpriteState selectableTransition;

		public bool isDisplayedInItemCard;

		public Ease confirmationEase = Ease.InBack;

		public float confirmationAnimDuration = 0.15f;

		public Vector3 confirmationScale = new Vector3(1f, 1.5f, 1f);

		/// <summary>
		/// Overwritten in Awake with the layout group's actual spacing, so this literal only
		/// matters before Awake.
		/// </summary>
		private float powerIconsInitialSpacing = -8.5f;

		/// <summary>
		/// Starting at None means the first DisplayAttack always differs from the computed state
		/// and applies it.
		/// </summary>
		private AttackButtonState currentState = AttackButtonState.None;

		private AttackInstance _displayedAttack;

		private int displayedBaseDamage;

		private int displayedBonus;

		/// <summary>
		/// Added into displayedPower and tested for a negative net modifier, while its magnitude
		/// decides how many icons are faded.
		/// </summary>
		private int displayedMalus;

		private CreatureCardDisplayer _creatureCardDisplayer;

		private PassOnPointerEvent passOnPointerEvent;

		private bool attackConfirmed;

		private List<Image> spawnedIcons = new List<Image>();

		public Action onAttackClicked;

		public Action onAttackHighlighted;

		public Color bonusColor;

		public Color malusColor;

		private float powerIconWidth;

		private bool isAttackBlocked;

		[SerializeField]
		private Color initialDamageDisplayColor;

		/// <summary>
		/// Nullable so GetAttackNameColor can fall back to white if Awake has not captured the
		/// label colour yet.
		/// </summary>
		private Color? initialAttackNameColor;

		private CanvasGroup canvasGroup;

		private Tween confirmationIndicatorColorTween;

		private Tween selectionIndicatorScaleTween;

		/// <summary>
		/// Upper limit on sword icons; larger totals are scaled down proportionally in
		/// RefreshPowerIcons.
		/// </summary>
		private const int maxNumberOfIcons = 25;

		public AttackInstance DisplayedAttack => _displayedAttack;

		private int displayedPower => displayedBaseDamage + displayedBonus + displayedMalus;

		private Color mutationTalentColor => ConstantsManager.BattleConfig.mutationTextColor;

		private void Awake()
		{
			initialAttackNameColor = attackName.color;
			canvasGroup = GetComponent<CanvasGroup>();
			// Child 0 of powerIconsParent is the template that SpawnIcon clones, so its width
			// stands for every icon.
			powerIconWidth = powerIconsParent.GetChild(0).GetComponent<RectTransform>().rect.width;
			powerIconsInitialSpacing = powerIconsLayoutGroup.spacing;
		}

		public void DisplayAttack(AttackInstance attackInstance)
		{
			AttackInstance lastDisplayedAttack = _displayedAttack;
			_displayedAttack = attackInstance;
			attackName.text = attackInstance.AttackName;
			attackDescription.text = KeywordParser.GetDescriptionWithKeywordsHighlighted(attackInstance);
			attackName.color = GetAttackNameColor();
			// An attack that cannot be selected is shown italic, at half alpha and
			// non-interactable (see UpdateCanvasGroup).
			isAttackBlocked = !attackInstance.CanBeSelected;
			attackName.fontStyle = (isAttackBlocked ? FontStyles.Italic : FontStyles.Normal);
			RefreshNumberOfUsesDisplay();
			// Only Attack-type moves show a damage number; other move types get an empty label.
			if (attackInstance.MoveType == AttackScriptableObject.AttackType.Attack)
			{
				SetAttackNumberDisplay();
			}
			else
			{
				attackDamageNumber.text = "";
			}
			RefreshPowerIcons();
			AdjustPowerIconsSpacingIfNeeded();
			UpdateCanvasGroup();
			keywordInfoManager.keywordableAbility = attackInstance;
			// The state is recomputed on every call, but button wiring is reapplied only when it
			// changes.
			AttackButtonState appropriateState = GetAppropriateState();
			if (appropriateState != currentState)
			{
				currentState = appropriateState;
				UpdateButtonBehaviourBasedOnState();
			}
			// Showing a different attack clears any pending confirmation, while the very first
			// display (no previous attack) leaves it untouched.
			if (lastDisplayedAttack != null && lastDisplayedAttack != attackInstance)
			{
				SetConfirmationEnable(enable: false);
			}
		}

		private void RefreshNumberOfUsesDisplay()
		{
			if (_displayedAttack.IsLimitedUse)
			{
				// For example, 2 of 3 uses left shows "2/3".
				numberOfUses.text = $"{_displayedAttack.CurrentNumberOfUses}/{_displayedAttack.MaxNumberOfUses}";
			}
			else
			{
				numberOfUses.text = "";
			}
		}

		private void UpdateCanvasGroup()
		{
			if (canvasGroup == null)
			{
				canvasGroup = GetComponent<CanvasGroup>();
			}
			if (isAttackBlocked)
			{
				canvasGroup.alpha = 0.5f;
				attackButton.interactable = false;
			}
			else
			{
				canvasGroup.alpha = 1f;
				attackButton.interactable = true;
			}
		}

		private void SetAttackNumberDisplay()
		{
			int num = displayedPower;
			// A negative total is shown as "(0)", e.g. base 3 with malus -5. The colour still
			// follows the net modifier, so that case is malus-coloured.
			attackDamageNumber.text = $"({((num > 0) ? num : 0)})";
			int num2 = displayedBonus + displayedMalus;
			if (num2 > 0)
			{
				attackDamageNumber.color = bonusColor;
			}
			else if (num2 < 0)
			{
				attackDamageNumber.color = malusColor;
			}
			else
			{
				attackDamageNumber.color = initialDamageDisplayColor;
			}
		}

		private Color GetAttackNameColor()
		{
			// The mutation colour applies only to an owned attack shown outside an item card.
			if (_displayedAttack.IsFromMutation && _displayedAttack.Owner != null && !isDisplayedInItemCard)
			{
				return mutationTalentColor;
			}
			return initialAttackNameColor ?? Color.white;
		}

		public void ToggleConfirmationEnable()
		{
			SetConfirmationEnable(!attackConfirmed);
		}

		public void OnPressedButton()
		{
			if (currentState == AttackButtonState.PlayerUsable)
			{
				onAttackClicked?.Invoke();
			}
		}

		/// <summary>
		/// Checks are ordered by priority: item card, blocked, inventory or whistle display mode,
		/// player 2 owner, AI choosing player 1's moves, and then whether the owner is on its
		/// board. Any exception from the long reference chains (for example a null Owner) is
		/// swallowed, and the check falls through to the next test.
		/// </summary>
		private AttackButtonState GetAppropriateState()
		{
			if (isDisplayedInItemCard)
			{
				return AttackButtonState.Unusable;
			}
			if (isAttackBlocked)
			{
				return AttackButtonState.Blocked;
			}
			try
			{
				BoardDisplayManager.DisplayMode currentDisplayMode = _displayedAttack.Owner.CurrentPlayerState.BattleState.BattleManager.boardDisplayManager.CurrentDisplayMode;
				if (currentDisplayMode == BoardDisplayManager.DisplayMode.InventoryNoItem || currentDisplayMode == BoardDisplayManager.DisplayMode.InventoryItemSelected || currentDisplayMode == BoardDisplayManager.DisplayMode.Whistle)
				{
					return AttackButtonState.Unusable;
				}
			}
			catch
			{
			}
			// A null owner gives null here, which "?? false" turns into false, and it also fails
			// the next test, so it ends as Unusable.
			if (_displayedAttack.Owner?.IsPlayer2Creature ?? false)
			{
				return AttackButtonState.Unusable;
			}
			if (_displayedAttack.Owner?.IsPlayer2Creature == false)
			{
				try
				{
					IEnumerable<CreatureInstance> values = _displayedAttack.Owner.CurrentPlayerState.BoardCreatures.Values;
					if (EnemyAI.SelectMovesForPlayer1)
					{
						return AttackButtonState.Unusable;
					}
					if (values.Contains(_displayedAttack.Owner))
					{
						return AttackButtonState.PlayerUsable;
					}
				}
				catch
				{
				}
			}
			return AttackButtonState.Unusable;
		}

		private void UpdateButtonBehaviourBasedOnState()
		{
			if (passOnPointerEvent == null)
			{
				passOnPointerEvent = attackButton.GetComponent<PassOnPointerEvent>();
			}
			// Unusable leaves the button interactable but forwards clicks to what lies beneath.
			// None matches no case and changes nothing.
			switch (currentState)
			{
			case AttackButtonState.PlayerUsable:
				attackButton.interactable = true;
				passOnPointerEvent.passDownClickEvent = false;
				GetComponent<CanvasGroup>().blocksRaycasts = true;
				break;
			case AttackButtonState.Blocked:
				attackButton.interactable = false;
				passOnPointerEvent.passDownClickEvent = true;
				GetComponent<CanvasGroup>().blocksRaycasts = false;
				break;
			case AttackButtonState.Unusable:
				attackButton.interactable = true;
				passOnPointerEvent.passDownClickEvent = true;
				GetComponent<CanvasGroup>().blocksRaycasts = true;
				break;
			}
			// Usable attacks hide the box and drop colour tinting, while every other state shows a
			// white box with tinting.
			if (currentState == AttackButtonState.PlayerUsable)
			{
				attackBox.color = Color.clear;
				attackButton.transition = Selectable.Transition.None;
			}
			else
			{
				attackBox.color = Color.white;
				attackButton.transition = Selectable.Transition.ColorTint;
			}
		}

		/// <summary>
		/// Forces the button off when the attack is blocked or the board is in an inventory or
		/// whistle mode. Interactable, click pass-down and raycast blocking are then set together
		/// from the one flag.
		/// </summary>
		private void SetAttackButtonEnable(bool enable)
		{
			if (passOnPointerEvent == null)
			{
				passOnPointerEvent = attackButton.GetComponent<PassOnPointerEvent>();
			}
			if (isAttackBlocked)
			{
				enable = false;
			}
			try
			{
				BoardDisplayManager.DisplayMode currentDisplayMode = _displayedAttack.Owner.CurrentPlayerState.BattleState.BattleManager.boardDisplayManager.CurrentDisplayMode;
				if (currentDisplayMode == BoardDisplayManager.DisplayMode.InventoryNoItem || currentDisplayMode == BoardDisplayManager.DisplayMode.InventoryItemSelected || currentDisplayMode == BoardDisplayManager.DisplayMode.Whistle)
				{
					enable = false;
				}
			}
			catch (Exception)
			{
			}
			attackButton.interactable = enable;
			passOnPointerEvent.passDownClickEvent = !enable;
			GetComponent<CanvasGroup>().blocksRaycasts = enable;
		}

		public void SetConfirmationEnable(bool enable)
		{
			// Repeating the current value returns early, so no tween restarts.
			if (enable == attackConfirmed)
			{
				return;
			}
			attackConfirmed = enable;
			// The running fade is killed first so it cannot keep fading after the indicator is set
			// back to white.
			confirmationIndicatorColorTween?.Kill();
			if (!enable)
			{
				confirmationIndicatorColorTween = confirmationIndicator.DOFade(0f, 0.2f);
			}
			else
			{
				confirmationIndicator.color = Color.white;
			}
			// On confirmation the indicator jumps to confirmationScale and eases back to one over
			// confirmationAnimDuration.
			if (enable)
			{
				selectionIndicatorScaleTween?.Kill();
				confirmationIndicator.transform.localScale = confirmationScale;
				selectionIndicatorScaleTween = confirmationIndicator.transform.DOScale(Vector3.one, confirmationAnimDuration).SetEase(confirmationEase);
			}
		}

		private void RefreshPowerIcons()
		{
			// Status moves show a single statusMove icon and zero power. The icons are rebuilt
			// only if they are not already exactly that one icon.
			if (_displayedAttack.MoveType == AttackScriptableObject.AttackType.Status)
			{
				displayedBaseDamage = 0;
				displayedBonus = 0;
				displayedMalus = 0;
				if (spawnedIcons.Count != 1 || spawnedIcons[0].sprite != statusMove)
				{
					DeleteIcons(spawnedIcons.Count);
					SpawnIcon(statusMove);
				}
				return;
			}
			// Unity-destroyed entries compare equal to null and are dropped before the icons are
			// counted.
			spawnedIcons.RemoveAll((Image x) => x == null);
			displayedBaseDamage = _displayedAttack.BaseAttackDamage;
			StatModifier attackStatModifier = _displayedAttack.GetAttackStatModifier(returnClampedValue: true);
			displayedBonus = _displayedAttack.GetAttackDamageBonus(attackStatModifier);
			displayedMalus = _displayedAttack.GetAttackDamageMalus(attackStatModifier);
			// The malus does not lower the icon count; it fades icons instead. For base 4, bonus 2
			// and malus -3 there are 6 icons, the last 2 use the bonus sprite and the last 3 are
			// faded. A negative total makes SpawnAppropriateNumberOfIcons delete every icon.
			int val = displayedBaseDamage + displayedBonus;
			int num = Math.Min(val, 25);
			SpawnAppropriateNumberOfIcons(num);
			spawnedIcons.RemoveAll((Image x) => x == null);
			foreach (Image spawnedIcon in spawnedIcons)
			{
				spawnedIcon.color = Color.white;
				spawnedIcon.sprite = normalSword;
			}
			int num2 = displayedBonus;
			// Above the cap the bonus share is scaled: base 40 and bonus 10 give val 50 and
			// round(10/50*25) = 5 bonus icons out of 25.
			if (val > 25)
			{
				num2 = Mathf.RoundToInt((float)displayedBonus / (float)val * 25f);
			}
			for (int i = 0; i < num2 && i < spawnedIcons.Count; i++)
			{
				// Bonus swords are marked from the right end of the row.
				spawnedIcons[spawnedIcons.Count - 1 - i].sprite = bonusSword;
			}
			try
			{
				int num3 = Mathf.Abs(displayedMalus);
				if (val > 25)
				{
					num3 = Mathf.RoundToInt((float)Mathf.Abs(displayedMalus) / (float)val * 25f);
				}
				// Faded icons are also counted from the right end. The loop stops at the first
				// icon when the malus exceeds the icon count.
				for (int j = 0; j < num3; j++)
				{
					int index = spawnedIcons.Count - 1 - j;
					if (index < 0)
					{
						break;
					}
					Image image = spawnedIcons[index];
					image.color = new Color(image.color.r, image.color.g, image.color.b, 0.4f);
				}
			}
			catch
			{
			}
			// Destroys the GameObjects of the first n listed icons.
			void DeleteIcons(int numberOfIconsToDelete)
			{
				spawnedIcons.RemoveAll((Image x) => x == null);
				for (int k = 0; k < Math.Min(spawnedIcons.Count, numberOfIconsToDelete); k++)
				{
					UnityEngine.Object.Destroy(spawnedIcons[k].gameObject);
				}
				spawnedIcons.RemoveAll((Image x) => x == null);
			}
			void SpawnIcon(Sprite spriteIcon)
			{
				// The clone is activated explicitly so it shows even if the template is inactive.
				GameObject obj = UnityEngine.Object.Instantiate(powerIconsParent.GetChild(0).gameObject, powerIconsParent);
				Image component = obj.GetComponent<Image>();
				component.sprite = spriteIcon;
				obj.SetActive(value: true);
				spawnedIcons.Add(component);
			}
			void SpawnAppropriateNumberOfIcons(int targetIconCount)
			{
				int count = spawnedIcons.Count;
				int num4 = targetIconCount - count;
				if (num4 > 0)
				{
					for (int l = 0; l < num4; l++)
					{
						SpawnIcon(normalSword);
					}
				}
				else if (num4 < 0)
				{
					DeleteIcons(Mathf.Abs(num4));
				}
			}
		}

		/// <summary>
		/// A positive result means the estimated right edge passes the name box width minus the
		/// space kept for the uses counter.
		/// </summary>
		private float GetDamageNumberPositionOverflow()
		{
			float width = numberOfUses.rectTransform.rect.width;
			return GetEstimatedAttackDamageNumberPosition() - (nameBox.rect.width - width);
		}

		private float GetEstimatedAttackDamageNumberPosition()
		{
			// Estimated as name width + separator width + n icon widths + (n-1) spacings + damage
			// number width.
			return 0f + attackName.rectTransform.rect.width + namePowerSeparator.rectTransform.rect.width + (powerIconWidth * (float)spawnedIcons.Count + powerIconsInitialSpacing * (float)(spawnedIcons.Count - 1)) + attackDamageNumber.rectTransform.rect.width;
		}

		private void AdjustPowerIconsSpacingIfNeeded()
		{
			float num = GetDamageNumberPositionOverflow();
			if (num <= 0f)
			{
				powerIconsLayoutGroup.spacing = powerIconsInitialSpacing;
				return;
			}
			// This simplifies to the initial spacing minus overflow/(n-1). For example, spacing
			// -8.5, overflow 20 and 5 icons give -13.5. The result is never allowed to be wider
			// than the initial spacing.
			float num2 = (powerIconWidth * (float)spawnedIcons.Count + powerIconsInitialSpacing * (float)(spawnedIcons.Count - 1) - num - powerIconWidth * (float)spawnedIcons.Count) / (float)(spawnedIcons.Count - 1);
			if (num2 > powerIconsInitialSpacing)
			{
				num2 = powerIconsInitialSpacing;
			}
			powerIconsLayoutGroup.spacing = num2;
		}

		public void OnAttackHighlighted()
		{
			onAttackHighlighted?.Invoke();
			// The highlight callback always fires, but the selection indicator appears only for a
			// usable attack.
			if (currentState == AttackButtonState.PlayerUsable)
			{
				selectionIndicator.DOFade(1f, 0.1f);
			}
		}

		public void OnAttackUnhighlighted()
		{
			selectionIndicator.DOFade(0f, 0.1f);
		}

		/// <summary>
		/// Killing the tweens stops them from touching images of a destroyed displayer.
		/// </summary>
		private void OnDestroy()
		{
			confirmationIndicatorColorTween?.Kill();
			selectionIndicatorScaleTween?.Kill();
		}
	}
}
