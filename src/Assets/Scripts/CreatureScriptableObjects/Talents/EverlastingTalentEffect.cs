/*
 * Turns overhealing into extra max health. Each point healed beyond what was missing adds one
 * max-health mutation until MaxHealth reaches maxHealth, and then the owner is healed to full. In
 * battle a message is shown only when overhealing happened and the cap had not been reached before
 * the heal. Outside battle only the stats change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class EverlastingTalentEffect : AbstractTalentEffect, IUpdateTrigger
{
    public int maxHealth = 30;
    public LocalizedString notificationContent;

    protected override async Task OnAfterThisCreatureGetsHealed(HealContext healContext)
    {
        bool canShowMessage = true;
        // The cap is checked before the mutations are added, so the heal that reaches the cap
        // still shows the message.
        if (TalentOwner.MaxHealth >= maxHealth)
        {
            canShowMessage = false;
        }

        bool healedMoreThanMissingHealth = GiveExtraHPBasedOnHealing(healContext.healValue, (int)healContext.recoveredHpAfterHeal);
        if (!healedMoreThanMissingHealth)
        {
            return;
        }

        if (canShowMessage)
        {
            await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, false);
        }
    }

    protected override Task OnAfterThisCreatureGetsHealedOutsideOfBattle(HealContext healContext)
    {
        int healValue = healContext.healValue;
        int recoveredHpAfterHeal = healContext.recoveredHpAfterHeal.GetValueOrDefault();
        GiveExtraHPBasedOnHealing(healValue, recoveredHpAfterHeal);
        return Task.CompletedTask;
    }

    private bool GiveExtraHPBasedOnHealing(int healValue, int recoveredHpAfterHeal)
    {
        // Example: a heal of 5 that recovered 2 gives up to 3 mutations, and the loop stops early
        // once MaxHealth reaches maxHealth.
        int overHealedAmount = healValue - recoveredHpAfterHeal;
        if (overHealedAmount <= 0)
        {
            return false;
        }

        for (int i = 0; i < overHealedAmount; i++)
        {
            if (TalentOwner.MaxHealth >= maxHealth)
            {
                break;
            }

            TalentOwner.Mutations.Add(new MaxHealthMutation(TalentOwner));
        }

        // The owner ends at full health whenever any overheal happened, even if the cap meant no
        // mutation was added.
        TalentOwner.CurrentHealth = TalentOwner.MaxHealth;
        return true;
    }
}
