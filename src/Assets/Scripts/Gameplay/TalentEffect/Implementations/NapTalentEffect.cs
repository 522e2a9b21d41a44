/*
 * Heals the owner by healAmount as it retreats.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class NapTalentEffect : AbstractTalentEffect
{
    public int healAmount = 4;
    public LocalizedString notificationText;

    protected override async Task OnBeforeRetreatThisCreature()
    {
        await EffectsAPI.HealCreature(TalentOwner, healAmount);
    }
}
