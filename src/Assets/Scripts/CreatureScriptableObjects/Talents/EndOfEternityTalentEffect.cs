/*
 * Turns permanent tokens into tokens that expire after three turns. Any token gained later, by
 * this creature or by any other, is converted before it lands. When the owner is played, every
 * token already on the board is converted in one pass. A conversion on gain plays the vfx and
 * shows the dialogue message each time, but the board-wide pass shows them at most once, however
 * many tokens changed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class EndOfEternityTalentEffect : AbstractTalentEffect
{
    public VfxDataScriptableObject vfx;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeOtherCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        await ConvertPermanentEffectToTemporary(gainedToken);
    }

    protected override async Task OnBeforeThisCreatureGainsToken(TokenContext tokenContext, TokenInstance gainedToken)
    {
        await ConvertPermanentEffectToTemporary(gainedToken);
    }

    protected override async Task OnThisCreaturePlayed()
    {
        List<CreatureInstance> allCreatures = EffectsAPI.GetAllCreaturesOnBoard();
        bool needsToShowMessage = false;
        foreach (CreatureInstance creature in allCreatures)
        {
            foreach (TokenInstance token in creature.TokenInstances)
            {
                // Passing false holds back the per-token message, so the pass below can show it
                // once after the loops.
                bool didConversion = await ConvertPermanentEffectToTemporary(token, false);
                if (didConversion)
                {
                    needsToShowMessage = true;
                }
            }
        }

        if (needsToShowMessage)
        {
            await DisplayMessageAndVfx();
        }
    }

    private async Task<bool> ConvertPermanentEffectToTemporary(TokenInstance gainedToken, bool showMessage = true)
    {
        // Invisible, situational, armor and sleep tokens are never converted, and each of these
        // early returns reports that no conversion happened.
        if (gainedToken.IsInvisible || gainedToken.IsSituational)
        {
            return false;
        }

        if (gainedToken.TokenEffect is ArmorTokenEffect)
        {
            return false;
        }

        if (gainedToken.TokenEffect is SleepTokenEffect)
        {
            return false;
        }

        if (gainedToken.HasInfiniteDuration)
        {
            // Counting from the current battle turn gives the token three turns from now, not from
            // when it was first added.
            gainedToken.TurnWhenTokenWasAdded = TalentOwnerPlayerState.BattleState.TurnCount;
            gainedToken.NumberOfTurnsLeft = 3;
        }
        else
        {
            // Tokens that already have a finite duration are left as they are and trigger no
            // message.
            return false;
        }

        if (showMessage)
        {
            await DisplayMessageAndVfx();
        }

        return true;
    }

    private async Task DisplayMessageAndVfx()
    {
        EffectsAPI.PlayVfx(vfx, TalentOwner, null);
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
    }
}
