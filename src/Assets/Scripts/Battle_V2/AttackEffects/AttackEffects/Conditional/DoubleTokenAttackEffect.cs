/*
 * Runs the damaging attack for Normal moves, or only the status animation for Status moves. It
 * then applies every entry in tokensToApply in list order. Each entry builds its own token
 * settings and picks its recipients by targetType: the owner's allies (optionally including the
 * owner), all of the owner's enemies, or one creature, either the owner or the attack's target. A
 * move of any other type skips the first step but still applies the tokens.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class DoubleTokenAttackEffect : AbstractAttackEffect
{
    /// <summary>
    /// Decides who receives a TokenToApply entry; EnemyTarget is handled in the single-target
    /// branch together with AttackOwner.
    /// </summary>
    public enum TargetType
    {
        AttackOwner,
        EnemyTarget,
        OwnerAllies,
        OwnerEnemies,
        OwnerAlliesIncludingItself
    }
    
    [System.Serializable]
    public class TokenToApply
    {
        public TokenScriptableObject tokenData;
        /// <summary>
        /// When false, NumberOfTurnsLeft keeps its default value in the settings.
        /// </summary>
        public bool limitedNumberOfTurns;
        public int numberOfTurns;
        public int tokenAmount = 1;
        public TargetType targetType;
    }
    
    public VfxDataScriptableObject vfxOnTokenTargets;
    public List<TokenToApply> tokensToApply;
    
    protected override async Task OnUseAttack()
    {

        if (AttackInstance.MoveType == AttackScriptableObject.AttackType.Normal)
        {
            await base.OnUseAttack();
        }
        else if(AttackInstance.MoveType == AttackScriptableObject.AttackType.Status)
        {
            await PlayStatusAttackAnimation(true);
        }

        foreach (var tokenToApply in tokensToApply)
        {
            var settings = new TokenInstance.TokenSettings();
            
            if (tokenToApply.limitedNumberOfTurns)
            {
                settings.NumberOfTurnsLeft = tokenToApply.numberOfTurns;
            }

            settings.Amount = tokenToApply.tokenAmount;
            
            if (tokenToApply.targetType == TargetType.OwnerAllies || tokenToApply.targetType == TargetType.OwnerAlliesIncludingItself)
            {
                var allies = EffectsAPI.GetCreatureAllies(AttackOwner);
                if (tokenToApply.targetType == TargetType.OwnerAlliesIncludingItself)
                {
                    // The owner is appended to the ally list only for the including-itself option.
                    allies.Add(AttackOwner);
                }
                
                foreach (var ally in allies)
                {
                    EffectsAPI.PlayVfx(vfxOnTokenTargets, ally);
                    
                    await EffectsAPI.AddToken(ally, tokenToApply.tokenData, settings);
                }
            }
            else if (tokenToApply.targetType == TargetType.OwnerEnemies)
            {
                var enemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
                
                foreach (var enemy in enemies)
                {
                    EffectsAPI.PlayVfx(vfxOnTokenTargets, enemy);
                    
                    await EffectsAPI.AddToken(enemy, tokenToApply.tokenData, settings);
                }
            }
            else
            {
                // Any type not handled above ends up here, and every one except AttackOwner goes
                // to Target.
                var target = (tokenToApply.targetType == TargetType.AttackOwner)
                    ? AttackOwner
                    : Target;
                
                EffectsAPI.PlayVfx(vfxOnTokenTargets, target);
                await EffectsAPI.AddToken(target, tokenToApply.tokenData, settings);
            }
        }
    }
}
