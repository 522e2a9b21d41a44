/*
 * Renders one item as a card: name, keyword-highlighted description, illustration, background
 * color, and rows of talents and attacks taken from the item's effect. DisplayItem fills
 * everything and is also the refresh path: Update calls RefreshDisplay every half second of
 * unscaled time, which reruns DisplayItem on the stored item. Row objects are kept between
 * refreshes and reused where the counts allow, and the layout is rebuilt immediately after each
 * fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DisplayScripts
{
    public class ItemCardDisplayer : AbstractCardDisplayer
    {
        private ItemInstance _displayedItem;

        public override CardInstance DisplayedCardInstance => _displayedItem;
        private List<TalentInstance> displayedTalents = new();
        private List<AttackInstance> displayedMoves = new();
        private List<TalentDisplayer> spawnedTalentDisplayers = new();
        private List<AttackDisplayer> spawnedAttackDisplayers = new();

        public Image cardBackground;
        public CardIllustrationDisplayer illustrationDisplayer;
        public TextMeshProUGUI itemName;
        public TextMeshProUGUI itemDescription;
        public KeywordInfoManager keywordInfoManager;

        public Transform contentListParent;
        public GameObject talentDisplayerPrefab;
        public GameObject attackDisplayerPrefab;
        
        private float autoRefreshInterval = 0.5f;
        private float refreshTimer;
        private void Start()
        {
            // The random start phase spreads the refreshes of many cards over time. A start of 0.3
            // gives the first refresh after 0.2 s.
            refreshTimer = UnityEngine.Random.Range(0f, autoRefreshInterval);
        }

        private void Update()
        {
            // Unscaled time keeps refreshes running when timeScale is 0.
            refreshTimer += Time.unscaledDeltaTime;
            
            if (refreshTimer >= autoRefreshInterval)
            {
                RefreshDisplay();
                refreshTimer = 0f;
            }
        }

        public void DisplayItem(ItemInstance itemInstance)
        {
            _displayedItem = itemInstance;
            
            RefreshIllustration();
            RefreshCardColor();

            itemName.text = itemInstance.ItemName;
            
            itemDescription.text = KeywordParser.GetDescriptionWithKeywordsHighlighted(itemInstance);

            // A null effect yields empty lists, which removes all rows.
            displayedMoves = itemInstance.ItemEffect?.GetAttacksToDisplay() ?? new List<AttackInstance>();
            displayedTalents = itemInstance.ItemEffect?.GetTalentsToDisplay() ?? new List<TalentInstance>();
            
            RefreshTalentsDisplay();
            RefreshAttacksDisplay();

            keywordInfoManager.keywordableAbility = itemInstance;
            
            // Forces the layout now, so row sizes are correct within the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentListParent.GetComponent<RectTransform>());
        }

        private void RefreshIllustration()
        {
            illustrationDisplayer.DisplayIllustration(_displayedItem);
        }

        private void RefreshCardColor()
        {
            cardBackground.color = _displayedItem.CardColor;
        }

        public void RefreshDisplay()
        {
            // Does nothing until DisplayItem has stored an item.
            if (_displayedItem == null)
                return;

            DisplayItem(_displayedItem);
        }

        public override void ToggleCardChosen(bool chosen)
        {
            // RefreshDisplay also writes this color, from the item's CardColor.
            cardBackground.color = chosen ? Color.green : Color.white;
        }

        /// <summary>
        /// An equal non-empty count reuses the existing rows in order; any other count destroys
        /// them all and creates one per talent, so 2 rows and 3 talents means 2 destroyed and 3
        /// created. Exceptions are logged with the talent and item, then rethrown.
        /// </summary>
        private void RefreshTalentsDisplay()
        {
            var talentsToDisplay = displayedTalents;

            if (talentsToDisplay.Count == spawnedTalentDisplayers.Count && talentsToDisplay.Count > 0)
            {
                for (int i = 0; i < spawnedTalentDisplayers.Count; i++)
                {
                    spawnedTalentDisplayers[i].DisplayTalent(talentsToDisplay[i]);
                    spawnedTalentDisplayers[i].isDisplayedInItemCard = true;
                }
            }
            else
            {
                spawnedTalentDisplayers.ForEach(talentDisplayer => Destroy(talentDisplayer.gameObject));
                spawnedTalentDisplayers.Clear();
            
                foreach (TalentInstance talentInstance in talentsToDisplay)
                {
                    TalentDisplayer instantiatedTalentDisplayer = Instantiate(talentDisplayerPrefab, contentListParent).GetComponent<TalentDisplayer>();
                    try
                    {
                        instantiatedTalentDisplayer.DisplayTalent(talentInstance);
                        instantiatedTalentDisplayer.isDisplayedInItemCard = true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Error while displaying talent {talentInstance?.TalentName} on {_displayedItem}: {e.Message}");
                        throw;
                    }
                    
                    spawnedTalentDisplayers.Add(instantiatedTalentDisplayer);
                }
            }
        }

        /// <summary>
        /// Adjusts the row count by the difference: 1 spawned and 3 wanted gives count -2 and adds
        /// two rows, while 3 spawned and 1 wanted removes two rows from the end. Every row is then
        /// refilled in order and moved to last sibling, so attack rows end up after the talent rows
        /// in the shared parent.
        /// </summary>
        private void RefreshAttacksDisplay()
        {
            var attacksToDisplay = displayedMoves;
            
            int count = spawnedAttackDisplayers.Count - attacksToDisplay.Count;
            if (count < 0)
            {
                for (int i = 0; i < -count; i++)
                {
                    AttackDisplayer instantiatedAttackDisplayer = Instantiate(attackDisplayerPrefab, contentListParent).GetComponent<AttackDisplayer>();
                    spawnedAttackDisplayers.Add(instantiatedAttackDisplayer);
                    
                    instantiatedAttackDisplayer.transform.SetAsLastSibling();
                }
            }
            else if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    AttackDisplayer attackDisplayerToRemove = spawnedAttackDisplayers.Last();
                    spawnedAttackDisplayers.Remove(attackDisplayerToRemove);
                    Destroy(attackDisplayerToRemove.gameObject);
                }
            }
            
            for (int i = 0; i < spawnedAttackDisplayers.Count; i++)
            {
                spawnedAttackDisplayers[i].DisplayAttack(attacksToDisplay[i]);
                spawnedAttackDisplayers[i].isDisplayedInItemCard = true;
                
                spawnedAttackDisplayers[i].transform.SetAsLastSibling();
            }
        }
    }
}
