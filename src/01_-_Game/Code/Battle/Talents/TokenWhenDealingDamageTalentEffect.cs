/*
 * After another creature takes positive damage not dealt by a token, adds tokenData to the owner
 * or to the victim. The damage must come from the owner, or from any team member, depending on
 * triggeringCreature. The message and VFX are skipped once the victim's health is zero or below,
 * but the token is still added.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenWhenDealingDamageTalentEffect : AbstractTalentEffect
{
    public int amount = 1;
    public VfxDataScriptableObject vfx;
    public TokenScriptableObject tokenData;
    public bool limitedTurns;
    public int numberOfTurns = 1;
    
    public enum TargetType
    {
        TalentOwner,
        EnemyTarget,
    }
    
    public TargetType targetType;
    
    public enum TriggeringCreature
    {
        TalentOwner,
        TalentOwnerTeam,

    }
    
    public TriggeringCreature triggeringCreature;
    
    public LocalizedString notificationContent;

    protected override async Task OnAfterOtherCreatureGetsDamaged(DamageContext damageContext)
    {
        if (triggeringCreature == TriggeringCreature.TalentOwner &&
            (damageContext.damageSource.TryGetSourceCreature() != TalentOwner))
            return;

        if (triggeringCreature == TriggeringCreature.TalentOwnerTeam)
        {
            var allies = EffectsAPI.GetCreatureAllies(TalentOwner);
            // The owner is appended to its allies so the team check also accepts damage the owner
            // dealt itself.
            allies.Add(TalentOwner);

            if (!allies.Contains(damageContext.damageSource.TryGetSourceCreature()))
                return;
        }

        // Checked only after the source-creature filters; damage whose source is a token is
        // ignored whoever owns it.
        if (damageContext.damageSource is TokenInstance) //Ignores damage dealt by tokens
        {
            return;
        }

        if (damageContext.damageValue > 0)
        {

            TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();

            tokenSettings.Amount = amount;

            if(limitedTurns)
                tokenSettings.NumberOfTurnsLeft = numberOfTurns;

            var target = (targetType == TargetType.TalentOwner ? TalentOwner : damageContext.victim);

            // Example: a 5-damage hit that leaves the victim at 0 health adds the token silently,
            // with no VFX.
            if (damageContext.victim.CurrentHealth > 0)
            {
                await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent, true);

                EffectsAPI.PlayVfx(vfx, TalentOwner, damageContext.victim);
            }


            await EffectsAPI.AddToken(target, tokenData, tokenSettings);

        }

    }
}
