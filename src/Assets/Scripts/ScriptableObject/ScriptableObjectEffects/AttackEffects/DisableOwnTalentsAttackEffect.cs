/*
 * After the normal attack, adds one talentDisabler token to the owner per talent and points each
 * new token at that talent.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DisableOwnTalentsAttackEffect : AbstractAttackEffect
{
    public TokenScriptableObject talentDisabler;

    protected override async Task OnUseAttack()
    {
        await base.OnUseAttack();
        foreach (TalentInstance talent in AttackOwner.TalentInstances)
        {
            TokenResult result = await EffectsAPI.AddToken(AttackOwner, talentDisabler, null);
            // An empty TokensAdded or a different token effect type throws here. The error is
            // logged and the loop continues.
            try
            {
                ((DisableTalentTokenEffect)result.TokensAdded[0].TokenEffect).talentToDisable =
                    talent;
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Error disabling talent: {e}");
            }
        }
    }
}
