/*
 * Gives the owning creature the configured token whenever it, or an allied creature, finishes
 * using a Status move, then shows the notification. Both hooks route into GainToken, which does
 * the move-type filtering.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using static AttackScriptableObject;

public class GainsTokenAfterAllyUsesStatusMoveTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenToGain;
    public bool limitedTurns;
    public int numberOfTurns = 1;
    public int tokenAmount = 1;
    public LocalizedString notificationContent;

    protected override async Task OnAfterThisCreatureUseMove(AttackInstance move)
    {
        await GainToken(move, TalentOwner);
    }

    protected override async Task OnAfterOtherCreatureUseMove(CreatureInstance moveUser, AttackInstance move)
    {
        if (!EffectsAPI.AreCreatureAllies(TalentOwner, moveUser))
        {
            return;
        }

        await GainToken(move, moveUser);
    }

    private async Task GainToken(AttackInstance move, CreatureInstance ally)
    {
        if (move.MoveType != AttackType.Status)
        {
            return;
        }
        // Waits 250 ms after the move before the token is added and the message shown.
        await UniTask.Delay(250);

        TokenInstance.TokenSettings tokenConfig = new TokenInstance.TokenSettings();
        tokenConfig.Amount = tokenAmount;

        // Without limitedTurns, NumberOfTurnsLeft keeps the TokenSettings default.
        if (limitedTurns)
        {
            tokenConfig.NumberOfTurnsLeft = numberOfTurns;
        }

        await EffectsAPI.AddToken(TalentOwner, tokenToGain, tokenConfig);
        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }
}
