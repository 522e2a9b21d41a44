using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sirenix.OdinInspector;

namespace CardEffectsScripts.TalentsScripts.Items
{
    public class FruitOfMightItemEffect : AbstractItemEffect
    {
        [System.Serializable]
        public class TokenToApply
        {
            public TokenScriptableObject tokenData;
            public int tokenAmount = 1;
        }

        public List<TokenToApply> tokensToApply;
        
        public bool limitedNumberOfTurns;
        public int numberOfTurns;

        protected override async Task<bool> OnUseItem()
        {
            // In the wild battle, the player can grab one item. If the player already has a fruit of might, let him grab a new one
            // Otherwise, it will look like the player found nothing
            // The same can be said about buffing your creature during the tutorial, as giving agility is needed and can make you lose a battle.
            if (ShouldBeBlockedByTutorial())
            {
                await WindowManager.DisplayOkInformation(ConstantsManager.BattleConfig.tutorialDontGiveSameItemWarning);
                return false;
            }

            TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();
            if (limitedNumberOfTurns)
                tokenSettings.NumberOfTurnsLeft = numberOfTurns;

            foreach (TokenToApply tokenToApply in tokensToApply)
            {
                tokenSettings.Amount = tokenToApply.tokenAmount;
                await EffectsAPI.AddToken(Target, tokenToApply.tokenData, tokenSettings);
            }
            
            return true;
        }

        private bool ShouldBeBlockedByTutorial()
        {
            if (FifthBattleTutorial.Instance == null)
                // Return false if no fifth battle tutorial is present. This prevents a bug where the player can't undo his fruit of might anymore
                return false;
            
            if (FifthBattleTutorial.Instance.ShouldPlayThisTutorial())
            {
                if (Target.TokenInstances.Count > 0)
                    return true;

                if (Target.IsPlayer2Creature && tokensToApply.Any(token => token.tokenData.TokenType == TokenScriptableObject.TokenTypeEnum.Positive))
                    return true;

                if (!Target.IsPlayer2Creature && tokensToApply.Any(token => token.tokenData.TokenType == TokenScriptableObject.TokenTypeEnum.Negative))
                    return true;
            }

            return false;
        }
    }
}
