/*
 * Runs a two-step status move. Using it sets a flag and shows a warning. At the next end of turn
 * the flag is consumed and every creature except the attacker gets the token, followed by the
 * animation, the visual effect and a second message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class AnestheticGasAttackEffect : AbstractAttackEffect
{
    public VfxDataScriptableObject vfxOnEndTurn;

    public TokenScriptableObject tokenToApply;

    /// <summary>
    /// The flag is serialized but hidden from the inspector, so a pending gas is kept by Clone.
    /// </summary>
    [SerializeField] [HideInInspector] private bool shouldGas = false;

    public LocalizedString beforeMessage;
    public LocalizedString afterMessage;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation();
        shouldGas = true;
        await EffectsAPI.ShowDialogueMessage(beforeMessage);
    }

    protected override async Task OnEndTurn()
    {
        if (!shouldGas) return;
        // The flag is cleared before the tokens go out, so one use fires only once.
        shouldGas = false;

        List<CreatureInstance> allCreatures = EffectsAPI.GetAllCreaturesOnBoard();

        // The attacker is removed, so it is never gassed.
        allCreatures.Remove(AttackOwner);

        TokenInstance.TokenSettings tokenSettings = new TokenInstance.TokenSettings();

        foreach (CreatureInstance creature in allCreatures)
        {
            var tokenInstance = await EffectsAPI.AddToken(creature, tokenToApply);
            // DontCountDownFirstTurn is cleared on every token this call added, since these tokens
            // arrive at end of turn.
            tokenInstance.TokensAdded.ForEach((token) => token.DontCountDownFirstTurn = false);
        }


        await PlayStatusAttackAnimation();
        EffectsAPI.PlayVfx(vfxOnEndTurn, AttackOwner);
        await EffectsAPI.ShowDialogueMessage(afterMessage);
    }
}
