/*
 * Consumes all of the owner's requiredTargetToken and deals that many damage to every enemy. If
 * the owner had none, it shows messageOnFail instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class LoseArmorToDamageAllLanesAttackEffect : AbstractAttackEffect
{
    public VfxDataScriptableObject vfxOnAttackSuccess;
    public VfxDataScriptableObject vfxOnTarget;
    public LocalizedString messageOnFail;
    public TokenScriptableObject requiredTargetToken;

    protected override async Task OnUseAttack()
    {
        List<CreatureInstance> targets = EffectsAPI.GetCreatureEnemies(AttackOwner);
        // The amounts of all matching instances are summed, so two instances of 2 give 4 damage to
        // each enemy.
        var tokenInstances = AttackOwner.TokenInstances.Where(x => x.TokenData == requiredTargetToken);
        int numberOfTargetTokens = 0;
        foreach (var token in tokenInstances)
        {
            numberOfTargetTokens += token.Amount;
        }

        // The tokens are removed before the count is checked, so they are spent even though no
        // damage can follow when the count is zero. In that case there is nothing to remove.
        await EffectsAPI.RemoveTokenScriptableObject(AttackOwner, requiredTargetToken);

        await PlayStatusAttackAnimation(true);
        if (numberOfTargetTokens < 1)
        {
            await EffectsAPI.ShowDialogueMessage(messageOnFail);
            return;
        }
        EffectsAPI.PlayVfx(vfxOnAttackSuccess, AttackOwner, null);
        // Each enemy gets its own VFX, followed by damage without an attack animation.
        foreach (var target in targets)
        {
            EffectsAPI.PlayVfx(vfxOnTarget, target, null);
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(target, numberOfTargetTokens);
        }
    }
}
