/*
 * Using the attack only plays the animation, shows the first message and marks the owner as
 * entrenched. The tokens come at the next end-turn trigger, when the owner and each ally get
 * token1 and token2 with their own amounts and a shared turn limit. The after message is then
 * shown once.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class EntrenchAttackEffect : AbstractAttackEffect, IEndTurnTrigger
{
    public TokenScriptableObject token1;
    public TokenScriptableObject token2;
    
    public LocalizedString beforeEntrenchMessage;
    public LocalizedString afterEntrenchMessage;

    public int amount1 = 1;
    public int amount2 = 1;

    public bool limitedTurns = true;
    public int numberOfTurns = 2;

    public bool playVFX = true;
    
    private bool isEntrenched = false;
    public VfxDataScriptableObject vfxOnEntrench;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);
        
        await EffectsAPI.ShowDialogueMessage(beforeEntrenchMessage);
        
        isEntrenched = true;
    }

    async Task IEndTurnTrigger.OnEndTurn()
    {
        // Tokens are applied only if the attack was used before this turn end.
        if (isEntrenched)
        {
            await ApplyTokensToAllAllies();
        }
        
        // Cleared at every turn end, so one use grants the tokens only once.
        isEntrenched = false;
    }

    private async Task ApplyTokensToAllAllies()
    {
        var allies = EffectsAPI.GetCreatureAllies(AttackOwner);
        allies.Add(AttackOwner);
        
        // One settings object serves both tokens and every creature; Amount is overwritten before
        // each AddToken, while NumberOfTurnsLeft is set only once.
        var settings = new TokenInstance.TokenSettings();
        
        if (limitedTurns)
        {
            settings.NumberOfTurnsLeft = numberOfTurns;
        }

        foreach (var ally in allies)
        {
            if (playVFX)
            {
                EffectsAPI.PlayVfx(vfxOnEntrench, ally);
            }

            settings.Amount = amount1;
            
            await EffectsAPI.AddToken(ally, token1, settings);
            
            settings.Amount = amount2;
            
            await EffectsAPI.AddToken(ally, token2, settings);
        }
        
        // Shown once, after every creature has been processed.
        await EffectsAPI.ShowDialogueMessage(afterEntrenchMessage);
    }
}
