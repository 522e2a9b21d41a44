/*
 * When the owner is placed, removes negative tokens from it and from each of its allies. If
 * anything was removed, it plays the vfx and shows a message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class CureOnPlayTalentEffect : AbstractTalentEffect
{
    public VfxDataScriptableObject vfx;
    public LocalizedString notificationContent;

    private bool needToShowMessage;

    protected override async Task OnThisCreaturePlayed()
    {
        needToShowMessage = false;

        var allies = EffectsAPI.GetCreatureAllies(TalentOwner);
        allies.Add(TalentOwner);
        foreach (CreatureInstance ally in allies)
        {
            // FindAll builds a separate list, so removals do not alter the collection being
            // iterated.
            List<TokenInstance> tokens = ally.TokenInstances.FindAll(token => token.TokenType == TokenScriptableObject.TokenTypeEnum.Negative);

            foreach (var token in tokens)
            {
                var results = await EffectsAPI.RemoveTokenScriptableObject(ally, token.TokenData);

                // The flag stays false if every removal reports zero, which skips the vfx and
                // message.
                if (results.AmountOfTokensRemoved > 0)
                {
                    needToShowMessage = true;
                }
            }
        }

        if (needToShowMessage)
        {
            EffectsAPI.PlayVfx(vfx, TalentOwner);
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
