/*
 * Each time the talent owner kills a target, it gains one damage token and one speed token, and a
 * notification is queued for after the current attack sequence.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class ApexPredatorTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;

    protected override async Task OnThisCreatureKilledTarget(CreatureInstance killedCreature, DamageContext damageContext)
    {
        await EffectsAPI.AddDamageToken(TalentOwner, 1);
        await EffectsAPI.AddSpeedToken(TalentOwner, 1);
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);
    }
}
