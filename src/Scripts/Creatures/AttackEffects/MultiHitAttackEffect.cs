/*
 * Repeats the base attack several times. After each hit it can apply a token to either the owner
 * or the target.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class MultiHitAttackEffect : AbstractAttackEffect
{
    public enum TargetType
    {
        AttackOwner,
        EnemyTarget,
    }
    public int numberOfHits = 2;
    public bool requireTargetTokenForMultiHit;
    public TokenScriptableObject requiredTargetToken;
    public LocalizedString messageIfTargetHasToken;

    public bool applyToken;
    public TokenScriptableObject tokenData;
    public int tokenAmount = 1;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;
    public TargetType targetType;
    protected override async Task OnUseAttack()
    {
        // The hit count is decided once, before any hit lands.
        int hits = GetNumberOfHits();
        for (int i = 0; i < hits; i++)
        {
            // The token recipient is chosen before each hit. It is then checked for positive
            // health afterward, so a creature killed by the hit receives no token.
            var target = targetType == TargetType.AttackOwner ? AttackOwner : TargetOrClosestCreature;
            
            await base.OnUseAttack();
            // The message is queued only on the second hit. In token-gated mode, a second hit
            // happens only when the target had the required token.
            if (i == 1 && requireTargetTokenForMultiHit)
            {
                await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(messageIfTargetHasToken, false);
            }
            TokenInstance.TokenSettings settings = new TokenInstance.TokenSettings();
            if (applyToken && target.CurrentHealth > 0)
            {
                // If limitedNumberOfTurns is not set, NumberOfTurnsLeft is left at its default in
                // the new settings.
                if (limitedNumberOfTurns) settings.NumberOfTurnsLeft = numberOfTurns;
                
                settings.Amount = tokenAmount;
                await EffectsAPI.AddToken(target, tokenData, settings);
            }
        }
    }

    /// <summary>
    /// In token-gated mode, a missing target or one without requiredTargetToken gets 1 hit instead
    /// of numberOfHits.
    /// </summary>
    int GetNumberOfHits()
    {
        if (requireTargetTokenForMultiHit)
        {
            if (TargetOrClosestCreature != null && EffectsAPI.HasToken(TargetOrClosestCreature, requiredTargetToken))
            {
                return numberOfHits;
            }
            return 1;
        }

        return numberOfHits;

    }
}
