/*
 * After the owning creature uses a move, gives it the configured token if that move is a Status
 * move, then shows the notification.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using static AttackScriptableObject;
using static EffectsAPI;

public class FortressTalentEffect : AbstractTalentEffect
    {
        public TokenScriptableObject token;
        public bool limitedNumberOfTurns;
        public int numberOfTurns;
        public int tokenAmount = 1;
        public LocalizedString notificationContent;

        protected override async Task OnAfterThisCreatureUseMove(AttackInstance move)
        {
            // The settings are built before the move type is checked. NumberOfTurnsLeft is set
            // only when limitedNumberOfTurns is on; otherwise it keeps the TokenSettings default.
            TokenInstance.TokenSettings token1config = new TokenInstance.TokenSettings();
            if (limitedNumberOfTurns)
            {
                token1config.NumberOfTurnsLeft = numberOfTurns;
            }
            token1config.Amount = tokenAmount;

            if (move.MoveType == AttackType.Status)
            {
                await EffectsAPI.AddToken(TalentOwner, token, token1config);
                await EffectsAPI.ShowDialogueMessage(notificationContent);
            }
        }
    }
