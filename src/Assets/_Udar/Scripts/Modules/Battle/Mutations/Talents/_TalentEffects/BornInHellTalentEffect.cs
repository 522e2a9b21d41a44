/*
 * At each end of turn, if an enemy stands opposite the owner, this talent shows a message and
 * deals damageAmount to that enemy without an attack animation.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class BornInHellTalentEffect : AbstractTalentEffect
{
    public int damageAmount = 3;
    public LocalizedString notificationContent;

    protected override async Task OnEndTurn()
    {
        if (EffectsAPI.GetOpposingEnemy(TalentOwner) == null)
        {
            return;
        }

        await EffectsAPI.ShowDialogueMessage(notificationContent);
        await EffectsAPI.DamageCreatureWithoutAttackAnimation(EffectsAPI.GetOpposingEnemy(TalentOwner),damageAmount);
    }
}
