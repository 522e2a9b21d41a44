/*
 * Shows one talent's name and description, and marks its state on the name. A curse gets one color
 * and a mutation talent with an owner gets another. A talent that can't be used is struck through
 * and half-faded. Awake caches the starting name color and the CanvasGroup. DisplayTalent fills
 * the texts, color, blocked flag and alpha in that order. DisplayNoTalent swaps in a localized
 * placeholder and an empty description.
 */
using UnityEngine;
using TMPro;
using Action = System.Action;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace DisplayScripts
{

    public class TalentDisplayer : MonoBehaviour
    {
        private TalentInstance _displayedTalent;
        
        public TextMeshProUGUI talentName;
        public TextMeshProUGUI talentDescription;
        public LocalizedString noTalentString;
        public BetterButton talentButton;
        public Action onTalentHighlighted;
        public KeywordInfoManager keywordInfoManager;
        public bool isDisplayedInItemCard;
        
        private CanvasGroup canvasGroup;
        private Color mutationTalentColor => ConstantsManager.BattleConfig.mutationTextColor;
        private Color curseTalentColor => ConstantsManager.BattleConfig.curseTextColor;
        private Color? initialTalentNameColor = null;
        private bool isTalentBlocked;
        /// <summary>
        /// In an item card a blocked talent is never drawn struck through or faded.
        /// </summary>
        private bool ShouldShowTalentAsDisabled => isTalentBlocked && !isDisplayedInItemCard;

        private void Awake()
        {
            initialTalentNameColor = talentName.color;
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void DisplayTalent(TalentInstance talentInstance)
        {
            // Must be set first, because GetTalentColor reads _displayedTalent.
            _displayedTalent = talentInstance;
            talentName.text = talentInstance.TalentName?.ToUpper();
            talentDescription.text = KeywordParser.GetDescriptionWithKeywordsHighlighted(talentInstance);
            talentName.color = GetTalentColor();
            // Must be set before the next two lines, since both read ShouldShowTalentAsDisabled.
            isTalentBlocked = !talentInstance.CanUseTalent;
            talentName.fontStyle = ShouldShowTalentAsDisabled ? FontStyles.Strikethrough : FontStyles.Normal;
            UpdateCanvasGroup();
            keywordInfoManager.keywordableAbility = talentInstance;
        }

        /// <summary>
        /// The curse check wins over the mutation check. The mutation color needs an owner and a
        /// display outside an item card; every other case is white.
        /// </summary>
        private Color GetTalentColor()
        {
            if(_displayedTalent.IsCurse) return curseTalentColor;
            return (_displayedTalent.IsFromMutation && _displayedTalent.Owner != null && !isDisplayedInItemCard) 
                ? mutationTalentColor 
                : Color.white;
        }
        
        public void DisplayNoTalent()
        {
            _displayedTalent = null;
            talentName.text = noTalentString.GetLocalizedString();
            talentDescription.text = "";
        }

        private void UpdateCanvasGroup()
        {
            // Fetched lazily here in case DisplayTalent runs before Awake has cached the
            // CanvasGroup.
            if(canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
            
            if (ShouldShowTalentAsDisabled)
            {
                canvasGroup.alpha = 0.5f;
            }
            else
            {
                canvasGroup.alpha = 1f;
            }
        }

        public void OnTalentHighlighted()
        {
            onTalentHighlighted?.Invoke();
        }
    }
}
