/*
 * Runs a status move that trades health for tokens one point at a time, up to maxRepeats times,
 * and stops once health is 1.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class BellyDrumAttackEffect : AbstractAttackEffect
{
    public int maxRepeats = 10;
    public TokenScriptableObject tokenToAdd;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    public VfxDataScriptableObject vfx;

    protected override async Task OnUseAttack()
    {
        int amountOfTokenToAdd = 0;
        await PlayStatusAttackAnimation();
        TokenInstance.TokenSettings settings = new TokenInstance.TokenSettings();
        if (limitedNumberOfTurns)
        {
            settings.NumberOfTurnsLeft = numberOfTurns;
        }

        // Health is checked before each step: at 4 health with maxRepeats 10, three steps bring it
        // to 1 and add three tokens, while a creature already at 1 gets nothing.
        for (int i = 0; i < maxRepeats; i++)
        {
            if (AttackOwner.CurrentHealth == 1) break;
            amountOfTokenToAdd += 1;
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(AttackOwner, 1);
            EffectsAPI.PlayVfx(vfx, AttackOwner);
            await EffectsAPI.AddToken(AttackOwner, tokenToAdd, settings);
        }
    }
}
