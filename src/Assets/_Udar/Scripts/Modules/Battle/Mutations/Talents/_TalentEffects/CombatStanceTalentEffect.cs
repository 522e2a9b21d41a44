/*
 * Alternates the owner between two stances at each end of turn and announces every switch. In the
 * first stance, active from placement, its computed tokens gain token1 at 2. In the other stance
 * they gain token2 at 1.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class CombatStanceTalentEffect : AbstractTalentEffect
{
    [SerializeField]
    [HideInInspector]
    bool hasBeenOnFieldForAnEvenNumberOfTurns = true;

    public TokenScriptableObject token1;
    public TokenScriptableObject token2;
    public LocalizedString notificationContent1;
    public LocalizedString notificationContent2;

    protected override async Task OnThisCreaturePlayed()
    {
        hasBeenOnFieldForAnEvenNumberOfTurns = true;
        await EffectsAPI.ShowDialogueMessage(notificationContent1);
    }

    protected override async Task OnEndTurn()
    {
        if (hasBeenOnFieldForAnEvenNumberOfTurns)
        {
            hasBeenOnFieldForAnEvenNumberOfTurns = false;
            await EffectsAPI.ShowDialogueMessage(notificationContent2);
        }
        else if (!hasBeenOnFieldForAnEvenNumberOfTurns)
        {
            hasBeenOnFieldForAnEvenNumberOfTurns = true;
            await EffectsAPI.ShowDialogueMessage(notificationContent1);
        }
    }

    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        TokenInstance token = null;
        if (hasBeenOnFieldForAnEvenNumberOfTurns)
        {
            token = EffectsAPI.GenerateSituationalToken(TalentOwner, token1, 2);
        }
        else if (!hasBeenOnFieldForAnEvenNumberOfTurns)
        {
            token = EffectsAPI.GenerateSituationalToken(TalentOwner, token2, 1);
        }

        // Exactly one token is added per call, since one of the two branches always runs.
        tokenInstances.Add(token);

        base.ModifyThisCreatureTokens(ref tokenInstances);
    }
}
