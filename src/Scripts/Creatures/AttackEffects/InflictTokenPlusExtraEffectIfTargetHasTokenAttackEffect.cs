/*
 * Applies tokenData to the target. If the target already has tokenToDetect, it first deals extra
 * damage with a VFX and a message.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.Localization;

public class InflictTokenPlusExtraEffectIfTargetHasTokenAttackEffect : AbstractAttackEffect
{
    public int damage = 10;
    public TokenScriptableObject tokenData;
    public TokenScriptableObject tokenToDetect;
    public LocalizedString notificationContent;
    public VfxDataScriptableObject extraEffectVFX;

    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);
        // The check runs before tokenData is added, so a token applied by this same attack cannot
        // trigger the bonus.
        if (EffectsAPI.HasToken(Target, tokenToDetect ))
        {
            // This pause of 200 ms separates the status animation from the extra-effect VFX and
            // damage.
            await UniTask.Delay(200);
            EffectsAPI.PlayVfx(extraEffectVFX, Target, null);
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(Target, damage);
            await EffectsAPI.ShowDialogueMessage(notificationContent);

        }
        
        await EffectsAPI.AddToken(Target, tokenData, null);

    }
}
