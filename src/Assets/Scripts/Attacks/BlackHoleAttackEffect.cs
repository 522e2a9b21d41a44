/*
 * Runs a status move that moves each visible, non-situational token from every other creature on
 * the board to the attacker, queuing a notification for each one moved.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class BlackHoleAttackEffect : AbstractAttackEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation();
        List<CreatureInstance> allCreatures = EffectsAPI.GetAllCreaturesOnBoard();
        allCreatures.Remove(AttackOwner);
        foreach (CreatureInstance creature in allCreatures)
        {
            List<TokenInstance> tokens = creature.TokenInstances;
            // Creatures without tokens are skipped.
            if (tokens.Count == 0) continue;
            foreach (TokenInstance token in tokens)
            {
                if (!token.IsInvisible && !token.IsSituational)
                {
                    // The message is queued before each transfer, so one message is queued per
                    // token.
                    await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
                    await EffectsAPI.TransferToken(token, AttackOwner, true);
                }
            }
        }
    }
}
