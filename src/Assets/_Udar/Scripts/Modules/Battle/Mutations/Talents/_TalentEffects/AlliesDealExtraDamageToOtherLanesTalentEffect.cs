/*
 * Adds damageBonus to attacks made by the talent owner or its allies when the victim is not the
 * enemy directly opposite the attacker, then queues a notification after the attack sequence.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class AlliesDealExtraDamageToOtherLanesTalentEffect : AbstractTalentEffect
{
    public int damageBonus = 3;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeOtherCreatureAttacks(CreatureInstance creatureThatIsAttacking, DamageContext damageContext)
    {
        if (!EffectsAPI.GetCreatureAllies(TalentOwner).Contains(creatureThatIsAttacking))
        {
            return;
        }

        await ApplyBoost(creatureThatIsAttacking, damageContext);
    }

    protected override async Task OnBeforeThisCreatureAttacks(DamageContext damageContext)
    {
        await ApplyBoost(TalentOwner, damageContext);
    }

    async Task ApplyBoost(CreatureInstance attacker, DamageContext damageContext)
    {
        // With damageBonus 3, a 4-damage hit on a creature in another lane becomes 7, while a hit
        // on the opposing enemy stays at 4.
        if (EffectsAPI.GetOpposingEnemy(attacker) != damageContext.victim)
        {
            damageContext.damageValue += damageBonus;
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent,true);
        }
    }
}
