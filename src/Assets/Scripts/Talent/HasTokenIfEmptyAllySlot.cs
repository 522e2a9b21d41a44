/*
 * Gives the owning creature a situational token while at least one allied position returned for
 * its battle position is empty. OnUpdate refreshes isASlotEmpty and ModifyThisCreatureTokens reads
 * it, so the token follows the state found at the last update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

public class HasTokenIfEmptyAllySlot : AbstractTalentEffect
{
    public TokenScriptableObject tokenToAdd;
    public int amount = 1;
    private bool isASlotEmpty;

    protected override Task OnUpdate()
    {
        isASlotEmpty = false;
        List<BattlePosition> adjacentPositions = EffectsAPI.GetAlliedPositions(EffectsAPI.GetCreatureBattlePosition(TalentOwner));

        foreach (BattlePosition position in adjacentPositions)
        {
            if (position.GetCreature() == null)
            {
                isASlotEmpty = true;
                // One empty position is enough, so the scan stops there.
                break;
            }

        }

        return Task.CompletedTask;
    }

    protected override void ModifyThisCreatureTokens(ref List<TokenInstance> tokenInstances)
    {
        if (!isASlotEmpty)
        {
            return;
        }

        TokenInstance tokenToAdd = EffectsAPI.GenerateSituationalToken(TalentOwner, this.tokenToAdd, amount);
        tokenInstances.Add(tokenToAdd);
    }
}
