/*
 * At end of turn, cuts every temporary token on every creature on the board down to one turn left,
 * then plays a VFX and queues a message if any token was changed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;
using Cysharp.Threading.Tasks;


public class MadeInHeavenTalentEffect : AbstractTalentEffect
{
    public VfxDataScriptableObject vfx;
    public LocalizedString notificationContent;

    protected override async Task OnEndTurn()
    {
        await LowerTemporaryTokenTurns();
    }

    /// <summary>
    /// Gives this handler its place among other end-turn handlers. The base class decides how -10
    /// ranks.
    /// </summary>
    protected override int GetEndTurnPriority()
    {
        return -10;
    }

    private async Task LowerTemporaryTokenTurns()
    {
        List<CreatureInstance> creatures = EffectsAPI.GetAllCreaturesOnBoard();

        bool hasReducedTokenTurns = false;

        foreach (CreatureInstance creature in creatures)
        {
            foreach (TokenInstance token in creature.TokenInstances)
            {
                // Tokens that last forever, situational tokens, invisible tokens, armor tokens and
                // tokens already at 1 turn or less are skipped. Example: a token with 3 turns left
                // drops to 1, while one with 1 turn left stays as it is and does not trigger the
                // message.
                if (
                    !token.HasInfiniteDuration &&
                    !token.IsSituational &&
                    !token.IsInvisible &&
                    token.NumberOfTurnsLeft > 1 &&
                    token.TokenEffect is not ArmorTokenEffect
                )
                {
                    token.NumberOfTurnsLeft = 1;
                    hasReducedTokenTurns = true;
                }
            }
        }

        if (hasReducedTokenTurns)
        {
            await DisplayMessageAndVfx();
        }
    }

    private async Task DisplayMessageAndVfx()
    {
        if (vfx != null)
        {
            EffectsAPI.PlayVfx(vfx, TalentOwner);
        }
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
    }
}
