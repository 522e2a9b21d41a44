/*
 * Adds tokenData to the owner or to the creature opposing it at each end of turn, and also when
 * the owner is played if alsoApplyTokenWhenPlaced is set. Both paths resolve the target,
 * optionally play VFX, show a notification when the target exists and then call AddToken with
 * fresh default TokenSettings.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TokenEndOfTurnTalentEffect : AbstractTalentEffect
{
    public TokenScriptableObject tokenData;
    public int tokenAmount = 1;
    public bool limitedNumberOfTurns;
    public int numberOfTurns;

    public enum TargetType
    {
        TalentOwner,
        EnemyTarget,
    }

    /// <summary>
    /// The target is resolved again on every call, so EnemyTarget always refers to the creature
    /// opposing the owner at that moment.
    /// </summary>
    public TargetType targetType = TargetType.TalentOwner;
    public bool alsoApplyTokenWhenPlaced = false;

    public LocalizedString notificationContent;

    public VfxDataScriptableObject vfx;
    public bool playVFX = false;


    protected override async Task OnThisCreaturePlayed()
    {
        if (!alsoApplyTokenWhenPlaced)
            return;

        // When the resolved target is null, the VFX and the message are skipped, but AddToken is
        // still called with it.
        var target = targetType == TargetType.TalentOwner ? TalentOwner : BattleState.GetOpposingCreature(TalentOwner);

        var tokenSettings = new TokenInstance.TokenSettings();

        if (target != null)
        {
            if (playVFX)
                EffectsAPI.PlayVfx(vfx, TalentOwner, target);

            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        await EffectsAPI.AddToken(target, tokenData, tokenSettings);
    }

    /// <summary>
    /// Runs the same steps as the placement path on every end of turn, with no
    /// alsoApplyTokenWhenPlaced gate.
    /// </summary>
    protected override async Task OnEndTurn()
    {
        var target = targetType == TargetType.TalentOwner ? TalentOwner : BattleState.GetOpposingCreature(TalentOwner);

        var tokenSettings = new TokenInstance.TokenSettings();

        if (target != null)
        {
            if (playVFX)
                EffectsAPI.PlayVfx(vfx, TalentOwner, target);

            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }

        await EffectsAPI.AddToken(target, tokenData, tokenSettings);

    }
}
