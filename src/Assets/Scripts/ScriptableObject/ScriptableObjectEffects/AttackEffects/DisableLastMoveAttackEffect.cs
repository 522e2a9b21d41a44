/*
 * Disables the most recent move used by the target, or by the closest creature, and names both in
 * a message. If that creature never used a move, a failure message is shown instead.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class DisableLastMoveAttackEffect : AbstractAttackEffect
{
    public LocalizedString notificationContent;
    public LocalizedString failedMessage;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation();
        // The animation has already played by this point; with no creature found, the method ends
        // silently.
        if (TargetOrClosestCreature == null)
            return;

        AttackInstance targetLastUsedMove = GetLastUsedMove(TargetOrClosestCreature);
        if (targetLastUsedMove == null)
        {
            await EffectsAPI.ShowDialogueMessage(failedMessage);
            return;
        }

        await EffectsAPI.AddMoveDisabler(TargetOrClosestCreature, targetLastUsedMove);

        // Both variables are filled before the message is shown.
        EffectsAPI.SetLocalizedStringVariable(
            notificationContent,
            "move",
            targetLastUsedMove.AttackName
        );
        EffectsAPI.SetLocalizedStringVariable(
            notificationContent,
            "target",
            TargetOrClosestCreature.CreatureName
        );

        await EffectsAPI.ShowDialogueMessage(notificationContent);
    }

    private AttackInstance GetLastUsedMove(CreatureInstance creature)
    {
        var allTurnsHistory = BattleState.BattleHistory.GetAllTurnsHistory();

        // Walks history from the last entry back and returns the first move owned by the creature,
        // or null if there is none.
        for (int i = allTurnsHistory.Count - 1; i >= 0; i--)
        {
            var attackUsed = allTurnsHistory[i].movesUsed.Find(x => x.Owner == creature);
            if (attackUsed != null)
            {
                return attackUsed;
            }
        }

        return null;
    }
}
