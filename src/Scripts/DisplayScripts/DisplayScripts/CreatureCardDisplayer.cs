/*
 * Renders one creature card and keeps it in sync with its CreatureInstance. DisplayCreature runs
 * every refresh step in a fixed order: name, color, illustration, stars, stats, health bar, armor,
 * talents, attacks, shader and tokens. It then rebuilds the layout of the scrolling content list.
 * Update calls the same path again through RefreshDisplay on a timer, so state changed elsewhere
 * still reaches the card. Talent and attack rows are prefab instances kept in two lists and reused
 * where possible, and their click and highlight events feed into DecisionManager requests and
 * CardScroller scrolling. Armor and health changes are animated with DOTween, and evolution either
 * redraws this card or swaps it for a newly built one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DisplayScripts
{
    /// <summary>
    /// Card displayer for a creature. It keeps UI objects it spawned (talent rows, attack rows,
    /// stars, the no-talent indicator) and rebuilds or reuses them on every refresh.
    /// </summary>
    public class CreatureCardDisplayer : AbstractCardDisplayer
    {
        /// <summary>
        /// Talent rows in display order. Index i always shows TalentInstances[i] after
        /// RefreshTalentsDisplay.
        /// </summary>
        private readonly List<TalentDisplayer> spawnedTalentDisplayers = new();
        /// <summary>
        /// Attack rows in display order. Index i shows AttackInstances[i]. Rows are added or
        /// removed only at the end, so existing rows keep their event subscriptions.
        /// </summary>
        private readonly List<AttackDisplayer> spawnedAttackDisplayers = new();
        private CreatureInstance _displayedCreature;
        private bool isCardSelected;

        private Tween healthTween;
        /// <summary>
        /// Fill amount the health bar is animating toward. It starts at 1, so a creature first
        /// shown at full health needs no tween.
        /// </summary>
        private float targetedHealthFillAmount = 1;
        public CardIllustrationDisplayer illustrationDisplayer;
        public TokenDisplayManager tokenDisplayManager;
        public TokenInfoManager rightTokenInfoManager;
        public TokenInfoManager leftTokenInfoManager;
        public TextMeshProUGUI creatureName;
        public GameObject dangerLevelStar;
        public TextMeshProUGUI currentHealth;
        public TextMeshProUGUI currentSpeed;
        public TextMeshProUGUI currentArmor;
        public GameObject talentDisplayerPrefab;
        public GameObject attackDisplayerPrefab;
        public GameObject emptyTalentDisplayerPrefab;
        public GameObject talentSeparator;
        public Transform contentListParent;
        public Image cardBody;
        public Image healthBar;
        public GameObject armorParent;
        public Color bonusColor;
        public Color malusColor;
        public Color nicknameColor;

        /// <summary>
        /// Star count currently instantiated. It starts at 0, so a danger level of 0 never triggers
        /// a rebuild.
        /// </summary>
        private int numberOfDisplayedStars;
        private Vector3 armorParentInitialLocalPosition;
        /// <summary>
        /// Seconds between automatic refreshes: 0.4 on mobile and 0.2 elsewhere. This halves how
        /// often DisplayCreature runs on mobile.
        /// </summary>
        private float autoRefreshInterval => Application.isMobilePlatform ? 0.4f : 0.2f;
        private GameObject spawnedNoTalentIndicator;
        [SerializeField] private ControllerGlyph accessAttacksGlyph;
        private CardScroller cardScroller;

        public CardScroller CardScroller => cardScroller;
        private bool isAttackSelectionEnabled;
        private bool isChosen;
        public DecisionManager DecisionManager { get; set; }
        public CreatureInstance DisplayedCreature => _displayedCreature;

        public override CardInstance DisplayedCardInstance => _displayedCreature;
        public bool IsNameCensored { get; set; }
        public bool IsFoodPreferenceCensored { get; set; }

        // refresh bc of effect done after send to discard pile (+ Zzz token) etc
        private Tween hideArmorTween;
        /// <summary>
        /// Static, so it pauses or resumes refreshing on every creature card at once. In the editor
        /// it is toggled with the 0 and 9 keys in Update.
        /// </summary>
        public static bool debugStopRefreshingCard = false;

        // periodically refresh to handle states that cannot be called (ex: token changed by effect)
        private float refreshTimer = 0;

        private void Start()
        {
            // Starts each card at a random point in the interval. Cards shown together then
            // refresh on different frames instead of all on the same one.
            refreshTimer = Random.Range(0f, autoRefreshInterval);

            ButtonSelectedHandler.onCardSelected += () => isCardSelected = true;
            ButtonSelectedHandler.onCardUnselected += () => isCardSelected = false;

            // The scroller over the content list. OnAttackOrTalentHighlighted and
            // ScrollTowardsMoveIfNotVisible scroll it toward a row.
            cardScroller = GetComponentInChildren<CardScroller>();
            // Saved so the armor hide sequence, which moves the icon down by 20 units, can put it
            // back afterward.
            armorParentInitialLocalPosition = armorParent.transform.localPosition;
        }

        void Update()
        {
            // Runs every frame, not on the refresh timer, so the controller glyph follows board
            // navigation state without delay.
            RefreshAttackGlyphAccess();

            // debug
            if (Application.isEditor)
            {
                if (Input.GetKeyDown(KeyCode.Alpha0))
                {
                    debugStopRefreshingCard = true;
                    Debug.Log("Stopped refreshing card");
                }
                if (Input.GetKeyDown(KeyCode.Alpha9))
                {
                    debugStopRefreshingCard = false;
                    Debug.Log("Resumed refreshing card");
                }
            }

            // Uses unscaled time, so refreshes keep running while Time.timeScale is 0.
            refreshTimer += Time.unscaledDeltaTime;
            if (refreshTimer >= autoRefreshInterval)
            {
                RefreshDisplay();
                refreshTimer = 0;
            }
        }
        
        /// <summary>
        /// Full redraw for the given creature, which becomes the displayed creature. Calling it
        /// with a different instance switches the card. Every step reads _displayedCreature, so the
        /// assignment must come first.
        /// </summary>
        public void DisplayCreature(CreatureInstance creatureInstance)
        {
            _displayedCreature = creatureInstance;
            RefreshCardName();
            RefreshCardColor();
            RefreshIllustration();
            RefreshDangerLevelDisplay();
            RefreshHealthStatDisplay();
            RefreshSpeedStatDisplay();
            RefreshHealthBar();
            RefreshArmorDisplay();
            RefreshTalentsDisplay();
            RefreshAttacksDisplay();
            RefreshCardShader();
            RefreshCardTokens();
            // The talent and attack rows may have been added, removed or resized above. Forcing
            // the layout now gives the content list correct sizes in this frame, before any scroll
            // reads them.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentListParent.GetComponent<RectTransform>());
        }
        
        /// <summary>
        /// Used by the timer and by SetGraphicalAttackChoose. It does nothing before the first
        /// DisplayCreature or while the debug flag is set.
        /// </summary>
        public void RefreshDisplay()
        {
            if (_displayedCreature == null) return;
            if (debugStopRefreshingCard) return;
            DisplayCreature(_displayedCreature);
        }
        
        private void RefreshCardName()
        {
            // When IsNameCensored is set, the creature name is hidden behind a fixed placeholder.
            // Food icons are still appended after it unless food preference is censored
            // separately.
            creatureName.text = IsNameCensored ? "???" : _displayedCreature.CreatureName;

            if (ShouldDisplayFoodPreferenceIcons())
            {
                creatureName.text += " " + Alimentation.GetFoodPreferenceIcons(_displayedCreature);
            }
            
            if (_displayedCreature.HasNickname)
            {
                creatureName.color = nicknameColor;
            }
            else
            {
                creatureName.color = Color.white;
            }
            
            return;

            // Food icons appear only outside the fight view. That means the upcoming-enemy menu
            // for a player 2 creature, any inventory, the pause menu outside battle, or the draw
            // or discard pile during battle.
            bool ShouldDisplayFoodPreferenceIcons()
            {
                if (IsFoodPreferenceCensored) return false;
                if (UpcomingEnemyDisplayer.Instance != null && this.DisplayedCreature.IsPlayer2Creature && UpcomingEnemyDisplayer.Instance.IsMenuOpen) return true;
                if (InventoryDisplayManager.IsAnyInventoryDisplayed) return true;
                if (PauseMenuManager.instance != null && PauseMenuManager.instance.isOutsideOfBattle) return true;
                if (BoardDisplayManager.Instance != null)
                {
                    if (BattleManager.IsDiscardPileShown || BattleManager.IsDrawPileShown) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Refresh Card shader depending on creature capacity.
        /// </summary>
        public void RefreshCardShader()
        {
            // Exactly one of the three stat effects is applied, or none. Example: health boosts
            // summing to +2 and speed boosts summing to 0 apply only HealthMutation and remove the
            // other two.
            void ApplyStatShaderEffects()
            {
                if (HasPositiveHealthMutations() && HasPositiveSpeedMutations())
                    CardShaderManager.ApplyShaderEffect(CardShaderManager.ShaderEffect.HealthSpeedMutation);
                else
                    CardShaderManager.RemoveShaderEffect(CardShaderManager.ShaderEffect.HealthSpeedMutation);
                    
                if (HasPositiveHealthMutations() && !HasPositiveSpeedMutations())
                    CardShaderManager.ApplyShaderEffect(CardShaderManager.ShaderEffect.HealthMutation);
                else
                    CardShaderManager.RemoveShaderEffect(CardShaderManager.ShaderEffect.HealthMutation);
                    
                if (!HasPositiveHealthMutations() && HasPositiveSpeedMutations())
                    CardShaderManager.ApplyShaderEffect(CardShaderManager.ShaderEffect.SpeedMutation);
                else
                    CardShaderManager.RemoveShaderEffect(CardShaderManager.ShaderEffect.SpeedMutation);
            }
            
            // Picks one effect from the talent and attack mutation flags and removes the rest.
            // Talent mutations that are all curses count as no talent mutation for the first two
            // checks.
            void ApplyCapacityShaderEffects()
            {
                // Talent Attack shader effects
                if (HasTalentMutations() && DisplayedCreature.HasAttackMutations)
                    CardShaderManager.ApplyShaderEffect(CardShaderManager.ShaderEffect.TalentAttackMutation);
                else
                    CardShaderManager.RemoveShaderEffect(CardShaderManager.ShaderEffect.TalentAttackMutation);
                    
                // Talent shader effects
                if (HasTalentMutations() && !DisplayedCreature.HasAttackMutations)
                    CardShaderManager.ApplyShaderEffect(CardShaderManager.ShaderEffect.TalentMutation);
                else
                    CardShaderManager.RemoveShaderEffect(CardShaderManager.ShaderEffect.TalentMutation);
                
                // Attack shader effects
                if (!DisplayedCreature.HasTalentMutations && DisplayedCreature.HasAttackMutations)
                    CardShaderManager.ApplyShaderEffect(CardShaderManager.ShaderEffect.AttackMutation);
                else
                    CardShaderManager.RemoveShaderEffect(CardShaderManager.ShaderEffect.AttackMutation);
            }
            
            void ApplyParticleShaderEffects()
            {
                // Sleep particle effect
                if (DisplayedCreature.TokenInstances.Any(x => x.TokenData == ConstantsManager.BattleConfig.sleepToken))
                    CardShaderManager.ApplyConstantParticleEffect(CardShaderManager.ConstantParticles.Sleep);
                else
                    CardShaderManager.RemoveConstantParticleEffect(CardShaderManager.ConstantParticles.Sleep);
            }
            
            // Returns false for a creature with no talent mutations. A mutation whose
            // GeneratedTalent is null counts as not a curse, which makes the result false.
            bool AreAllTalentMutationsCurses()
            {
                var talentMutations = DisplayedCreature.Mutations.OfType<TalentMutation>().ToList();
                if (talentMutations.Count == 0) return false;
                return talentMutations.All(tm => tm.GeneratedTalent?.IsCurse ?? false);
            }

            bool HasTalentMutations() => _displayedCreature.HasTalentMutations && !AreAllTalentMutationsCurses();
        
            bool HasPositiveHealthMutations()
            {
                // Boosts are summed, so +3 and -3 mutations cancel and no health effect is shown.
                // Only a positive net total counts.
                int totalHealthBoost = DisplayedCreature.Mutations
                    .Where(x => x is MaxHealthMutation)
                    .Sum(x => (x as MaxHealthMutation).healthBoost);
                return totalHealthBoost > 0;
            }
        
            bool HasPositiveSpeedMutations()
            {
                // Same netting as health. For example, speed boosts of +1 and -2 give -1, so no
                // speed effect is shown.
                int totalSpeedBoost = DisplayedCreature.Mutations
                    .Where(x => x is SpeedMutation)
                    .Sum(x => (x as SpeedMutation).speedBoost);
                return totalSpeedBoost > 0;
            }
            
            ApplyStatShaderEffects();
            ApplyCapacityShaderEffects();
            ApplyParticleShaderEffects();
            
            // Fullscreen cards get their own effect, added or removed on every refresh so it also
            // follows an evolution that changes the card type.
            if (_displayedCreature.CreatureData.CardType == CreatureScriptableObject.CreatureCardType.Fullscreen)
            {
                CardShaderManager.ApplyShaderEffect(CardShaderManager.ShaderEffect.FullscreenCard);
            }
            else
            {
                CardShaderManager.RemoveShaderEffect(CardShaderManager.ShaderEffect.FullscreenCard);
            }
        }

        private void RefreshCardTokens()
        {
            tokenDisplayManager.RefreshDisplayedTokens(DisplayedCreature.TokenInstances);
        }

        private void RefreshAttackGlyphAccess()
        {
            // The glyph is shown only on a board where BoardDisplayManager allows navigating this
            // card's attacks. Outside a board it is always hidden.
            bool ShouldEnableControllerGlyph()
            {
                if (BoardDisplayManager.Instance == null) return false;
                return BoardDisplayManager.Instance.CanNavigateCardAttacks(this);
            }

            accessAttacksGlyph.gameObject.SetActive(ShouldEnableControllerGlyph());
        }

        public void SetAttacksSelectionNavigation(bool enable)
        {
            foreach (var attackDisplayer in spawnedAttackDisplayers)
            {
                // Navigation is a struct, so it is copied, changed and assigned back. Changing the
                // copy alone would not affect the button.
                var navigation = attackDisplayer.attackButton.navigation;
                // Vertical lets a controller move up and down through the rows. None takes the
                // rows out of controller navigation.
                navigation.mode = enable ? Navigation.Mode.Vertical : Navigation.Mode.None;
                attackDisplayer.attackButton.navigation = navigation;
            }

            foreach (var talentDisplayer in spawnedTalentDisplayers)
            {
                var navigation = talentDisplayer.talentButton.navigation;
                navigation.mode = enable ? Navigation.Mode.Vertical : Navigation.Mode.None;
                talentDisplayer.talentButton.navigation = navigation;
            }
        }

        /// <summary>
        /// Expects at least one spawned attack row, since First throws on an empty list.
        /// </summary>
        public void SelectFirstAttack()
        {
            var firstAttackDisplayer = spawnedAttackDisplayers.First();
            InputManager.SelectGameObject(firstAttackDisplayer.attackButton.gameObject);
            ButtonSelectedHandler.ApplySelectedEffects();
        }


        public void UnselectAllAttacks()
        {
            // Copies the attacks into a list first, because SetGraphicalAttackChoose may call
            // RefreshDisplay, which can add or destroy rows in spawnedAttackDisplayers.
            foreach (var attackInstance in spawnedAttackDisplayers.Select(ad => ad.DisplayedAttack).ToList())
            {
                SetGraphicalAttackChoose(attackInstance, false);
            }
        }
        
        public void SetGraphicalAttackChoose(AttackInstance attackInstance, bool select)
        {
            // Finds the row by reference to the AttackInstance, not by name.
            AttackDisplayer attackDisplayer = spawnedAttackDisplayers.FirstOrDefault(ad => ad.DisplayedAttack == attackInstance);

            if (attackDisplayer == null)
            {
                // when mouse clicking a move that is not displayed close to the mouse position, then we refresh the display from scratch (ex: first attack that was scrolled away), so we need to find the displayed attack again
                RefreshDisplay();
                attackDisplayer =
                    spawnedAttackDisplayers.FirstOrDefault(ad => ad.DisplayedAttack == attackInstance);
            }
            
            // Still missing after a full refresh means the creature no longer has this attack, so
            // only an error is logged.
            if (attackDisplayer == null)
            {
                Debug.LogError($"Attack {attackInstance.AttackName} not found on {DisplayedCreature.CreatureName}");
                return;
            }

            if (select)
            {
                attackDisplayer.SetConfirmationEnable(true);
            }
            else
            {
                attackDisplayer.SetConfirmationEnable(false);
            }
        }
        
        void RefreshDangerLevelDisplay()
        {
            // Rebuilds only when the count changes. This keeps the periodic refresh from
            // destroying and recreating stars every tick.
            if (numberOfDisplayedStars == _displayedCreature.DangerLevel) return;
            var parent = dangerLevelStar.transform.parent;
            // Child 0 is kept because it is the inactive dangerLevelStar template. Each copy is
            // cloned from it and activated. Destroy takes effect at frame end, so childCount and
            // the indices stay valid during the loop.
            for (int i = 1; i < parent.childCount; i++)
            {
                Destroy(parent.GetChild(i).gameObject);
            }
            
            for (int i = 0; i < _displayedCreature.DangerLevel; i++)
            {
                Instantiate(dangerLevelStar, parent).SetActive(true);
            }

            numberOfDisplayedStars = _displayedCreature.DangerLevel;
        }
        
        private void RefreshHealthStatDisplay()
        {
            // Shows "current/max" when an inventory is open, when the right-click panel is showing
            // this card, or when any card is selected. Otherwise only the current value is shown.
            bool ShouldShowMaxHealth()
            {
                if (InventoryDisplayManager.IsAnyInventoryDisplayed) return true;
                if (RightClickPanel.Instance != null && RightClickPanel.Instance.IsMenuOpen &&
                    RightClickPanel.Instance.DisplayedCreature == this) return true;
                if (ButtonSelectedHandler.IsSelected) return true;
                return false;
            }
            
            // check if parent has mutation to indicate it with color
            if (_displayedCreature.HasMaxHealthMutations)
            {
                // Compares against the creature's base data. For example, data max 10 with mutated
                // max 12 gives the good mutation color, and a mutated max of 8 gives the bad one.
                currentHealth.color = _displayedCreature.MaxHealth > _displayedCreature.CreatureData.MaxHealth
                    ? ConstantsManager.BattleConfig.mutationTextColor
                    : ConstantsManager.BattleConfig.badMutationTextColor;
            }
            else
            {
                currentHealth.color = Color.white;
            }
            
            if (ShouldShowMaxHealth())
            {
                currentHealth.text = $"{_displayedCreature.CurrentHealth}/{_displayedCreature.MaxHealth}";
            }
            else
            {
                currentHealth.text = _displayedCreature.CurrentHealth.ToString();
            }
        }

        private void RefreshSpeedStatDisplay()
        {
            // Speed is the live value and BaseSpeed the value without battle modifiers. Bonus or
            // malus color wins over the mutation color.
            int trueSpeed = _displayedCreature.Speed;
            int baseSpeed = _displayedCreature.BaseSpeed;
            
            currentSpeed.text = trueSpeed.ToString();
            
            if (trueSpeed > baseSpeed)
            {
                currentSpeed.color = bonusColor;
                return;
            }
            
            if (trueSpeed < baseSpeed)
            {
                currentSpeed.color = malusColor;
                return;
            }
            
            if (_displayedCreature.HasSpeedMutations)
            {
                // Reached only when the live speed equals BaseSpeed. For example, data speed 4
                // mutated to a BaseSpeed of 5 shows the good mutation color.
                currentSpeed.color = _displayedCreature.BaseSpeed > _displayedCreature.CreatureData.Speed
                    ? ConstantsManager.BattleConfig.mutationTextColor
                    : ConstantsManager.BattleConfig.badMutationTextColor;
                return;
            }
            
            currentSpeed.color = Color.white;
        }

        private void RefreshArmorDisplay()
        {
            // Adds up every armor token instance, so two stacks of 2 and 3 display 5.
            int armorAmount = DisplayedCreature.TokenInstances
                .Where(x => x.TokenData == ConstantsManager.BattleConfig.armorToken)
                .Sum(x => x.Amount);
            
            bool showArmor = armorAmount > 0;

        
            // The pop-in runs only on the change from hidden to shown. It first stops transform
            // tweens and ends any leftover hide sequence so they do not fight the scale from 0 to
            // 1.
            if (showArmor && !armorParent.activeSelf)
            {
                armorParent.SetActive(true);
                armorParent.transform.DOKill();
                hideArmorTween?.Kill(true);
            
                armorParent.transform.DOScale(Vector3.one, 0.18f)
                    .From(0f, true, isRelative: false)
                    .SetEase(Ease.OutBack);
            }
            else if (!showArmor && armorParent.activeSelf && hideArmorTween == null)
            {
                Sequence hideSequence = DOTween.Sequence();
                hideSequence.Append(armorParent.GetComponentInChildren<Image>().DOFade(0f, 0.3f).SetEase(Ease.InBack));
                hideSequence.Join(currentArmor.DOFade(0f, 0.3f).SetEase(Ease.InBack));
                hideSequence.Join(armorParent.transform.DOPunchScale(Vector3.one * 1.1f, 0.25f).SetEase(Ease.Linear));
                hideSequence.Join(armorParent.transform.DOBlendableLocalMoveBy(Vector3.down * 20f, 0.3f).SetEase(Ease.InBack));
                hideSequence.OnComplete(() =>
                {
                    // The fade and move changed the colors and position. OnComplete restores them
                    // so the next pop-in starts from the original look.
                    armorParent.SetActive(false);
                    hideArmorTween = null;
                    // Reset position for next time
                    armorParent.GetComponentInChildren<Image>().color = Color.white;
                    currentArmor.color = Color.white;
                    armorParent.transform.localPosition = armorParentInitialLocalPosition;
                });
                hideArmorTween = hideSequence.Play();
            }
        
            if (showArmor)
            {
                // The punch from scale 3 plays only when the number changes, comparing the old
                // text with the new value.
                if (currentArmor.text != armorAmount.ToString())
                {
                    currentArmor.transform.DOKill();
                    currentArmor.transform.DOScale(Vector3.one, 0.2f)
                        .From(3)
                        .SetEase(Ease.OutBack);
                }
                
                currentArmor.text = armorAmount.ToString();
            }
        }
        
        private void RefreshTalentsDisplay()
        {
            List<TalentInstance> talentInstances = _displayedCreature.TalentInstances;

            // if creature has same amount of talent displayer -> no need to pay the TalentDisplayer.DisplayTalent invok cost
            if (talentInstances.Count == spawnedTalentDisplayers.Count && talentInstances.Count > 0)
            {
                for (var i = 0; i < spawnedTalentDisplayers.Count; i++)
                {
                    spawnedTalentDisplayers[i].DisplayTalent(talentInstances[i]);
                }
                return;
            }

            // Any count change destroys every row and rebuilds in order. Each new row subscribes
            // its highlight event once, at creation.
            spawnedTalentDisplayers.ForEach(talentDisplayer => Destroy(talentDisplayer.gameObject));
            spawnedTalentDisplayers.Clear();
            foreach (TalentInstance talentInstance in talentInstances)
            {
                TalentDisplayer newDisplayer =
                    Instantiate(talentDisplayerPrefab, contentListParent).GetComponent<TalentDisplayer>();
                try
                {
                    newDisplayer.DisplayTalent(talentInstance);
                }
                catch (System.Exception e)
                {
                    // Names the talent and creature, then rethrows. The error still stops this
                    // refresh.
                    Debug.LogError(
                        $"Error while displaying talent {talentInstance?.TalentName} on {DisplayedCreature?.CreatureName}: {e.Message}");
                    throw;
                }

                spawnedTalentDisplayers.Add(newDisplayer);
                newDisplayer.onTalentHighlighted += () => OnAttackOrTalentHighlighted(newDisplayer.transform);
            }

            // The placeholder exists only while there are no talents, and at most once, because
            // the null check prevents a second copy.
            if (spawnedTalentDisplayers.Count == 0 && spawnedNoTalentIndicator == null)
            {
                spawnedNoTalentIndicator = Instantiate(emptyTalentDisplayerPrefab, contentListParent);
            }
            else if (spawnedTalentDisplayers.Count > 0)
            {
                Destroy(spawnedNoTalentIndicator);
                spawnedNoTalentIndicator = null;
            }

            if (spawnedNoTalentIndicator != null)
            {
                spawnedNoTalentIndicator.GetComponent<TalentDisplayer>().DisplayNoTalent();
            }

            if (spawnedTalentDisplayers.Count > 0)
            {
                // Moves the separator directly after the last talent row. Attack rows are then
                // pushed after it with SetAsLastSibling.
                talentSeparator.transform.SetSiblingIndex(spawnedTalentDisplayers.Last().transform.GetSiblingIndex() + 1);
            }
            talentSeparator.SetActive(spawnedTalentDisplayers.Count > 0);
        }

        private void RefreshAttacksDisplay()
        {
            List<AttackInstance> attackInstances = _displayedCreature.AttackInstances;
            // A negative value means rows are missing and a positive value means rows are extra.
            // For example, 2 rows and 4 attacks give -2, so 2 rows are spawned.
            int attackNumberDiff = spawnedAttackDisplayers.Count - attackInstances.Count;
            if (attackNumberDiff < 0)
            {
                // spawn new displayers
                for (int i = 0; i < -attackNumberDiff; i++)
                {
                    AttackDisplayer newDisplayer =
                        Instantiate(attackDisplayerPrefab, contentListParent).GetComponent<AttackDisplayer>();

                    spawnedAttackDisplayers.Add(newDisplayer);
                    newDisplayer.transform.SetAsLastSibling();
                    newDisplayer.onAttackClicked += () => OnAttackPressed(newDisplayer);
                    newDisplayer.onAttackHighlighted += () => OnAttackOrTalentHighlighted(newDisplayer.transform);
                }
            }
            else if (attackNumberDiff > 0)
            {

                // destroy extra displayers
                for (int i = 0; i < attackNumberDiff; i++)
                {
                    // Extra rows are removed from the end, so rows 0 to N-1 and their click
                    // handlers stay in place.
                    AttackDisplayer attackDisplayer =
                        spawnedAttackDisplayers.Last();
                    spawnedAttackDisplayers.Remove(attackDisplayer);
                    Destroy(attackDisplayer.gameObject);
                }
            }

            for (int i = 0; i < spawnedAttackDisplayers.Count; i++)
            {
                // display attack data
                spawnedAttackDisplayers[i].DisplayAttack(attackInstances[i]);
                // Moving each row last in index order keeps attacks below the talents and
                // separator, in the same order as AttackInstances.
                spawnedAttackDisplayers[i].transform.SetAsLastSibling();
            }
        }

        private void RefreshIllustration()
        {
            illustrationDisplayer.DisplayIllustration(_displayedCreature);
        }

        private void RefreshCardColor()
        {
            if (isChosen)
            {
                // Chosen state overrides the creature's color. ToggleCardChosen sets it and calls
                // this again.
                cardBody.color = Color.green;
            }
            else
            {
                cardBody.color = DisplayedCreature.CardColor;
            }
        }

        private void RefreshHealthBar()
        {
            // Fraction of health left. For example, 30 of 40 gives 0.75, and the bar animates from
            // its current fill to that value over 0.4 seconds.
            float cardHealthPercentRatio = DisplayedCreature.CurrentHealth / (float)DisplayedCreature.MaxHealth;
            if (targetedHealthFillAmount != cardHealthPercentRatio)
            {
                targetedHealthFillAmount = cardHealthPercentRatio;
                // A new change kills the running tween without completing it. The next tween then
                // starts from wherever the bar is now.
                healthTween?.Kill(false);
                healthTween = DOVirtual.Float(healthBar.fillAmount, targetedHealthFillAmount, 0.4f,
                        value => { healthBar.fillAmount = value; })
                    .SetEase(Ease.OutSine);
            }
        }

        private void OnAttackPressed(AttackDisplayer attackDisplayer)
        {
            // Does nothing when no DecisionManager is assigned, for example on cards shown outside
            // a decision.
            this.DecisionManager?.RequestAttack(DisplayedCreature, attackDisplayer.DisplayedAttack);
        }

        private void OnAttackOrTalentHighlighted(Transform attackDisplayer)
        {
            // Scrolls only for controller or keyboard input. With a mouse the highlighted row is
            // already under the pointer.
            if (!InputManager.Instance.IsUsingMouse)
            {
                cardScroller.ScrollTowards(attackDisplayer.GetComponent<RectTransform>());
            }
        }

        public void ScrollTowardsMoveIfNotVisible(AttackInstance move, bool forceScrollEvenIfVisible)
        {
            AttackDisplayer attackDisplayer = spawnedAttackDisplayers.FirstOrDefault(ad => ad.DisplayedAttack == move);
            if (attackDisplayer == null)
            {
                Debug.LogError($"Attack {move.AttackName} not found on {DisplayedCreature.CreatureName}");
                return;
            }

            // Without the force flag it scrolls only when the list is taller than the viewport.
            // There is no check of the row's own visibility.
            if (!forceScrollEvenIfVisible && !cardScroller.IsContentOverflowing()) return;

            cardScroller.ScrollTowards(attackDisplayer.GetComponent<RectTransform>());
        }
        
        public override void ToggleCardChosen(bool chosen)
        {
            isChosen = chosen;
            // Tints the illustration and its background green as well as the card body, so the
            // chosen state is visible across the whole card.
            illustrationDisplayer.illustrationImage.color = chosen ? Color.green : Color.white;
            illustrationDisplayer.BackgroundImage.color = chosen ? Color.green : Color.white;
            RefreshCardColor();
        }
        
        public async Task PlayEvolveAnimation(CreatureInstance evolvedCreature)
        {
            // Waits for the first half of the evolution effect on this card before any content
            // changes.
            await CardShaderManager.PlayEvolutionEffect(false);
            // A different card type needs a different card layout, so a new card is built from the
            // factory, put in this card's holder slot, and this object is destroyed. Its evolution
            // effect is started without being awaited.
            if (evolvedCreature.CreatureData.CardType != _displayedCreature.CreatureData.CardType)
            {
                var (cardObject, cardDisplayerComponent) = CardFactory.Instance.InstantiateCreatureCard(evolvedCreature, transform.parent, this.CardHolder);
                AbstractCardDisplayer cardDisplayerGeneric = cardDisplayerComponent;
                this.CardHolder.ReplaceCard(this, cardDisplayerGeneric);
                (cardDisplayerGeneric as CreatureCardDisplayer).CardShaderManager.PlayEvolutionEffect(true);
                Destroy(this.gameObject);
            }
            else
            {
                // With the same card type, this displayer simply redraws with the evolved
                // creature.
                DisplayCreature(evolvedCreature);
            }
            
            // The evolved creature's placed sound plays 0.75 seconds later. The method returns
            // without waiting for it.
            DOVirtual.DelayedCall(0.75f,
                () => { SoundsManager.PlayVoiceSound(evolvedCreature.CreatureData.PlacedSound); });
        }
    }
}
