/*
 * Shows a notification when an empty syringe is used on the owner, unless the essence that syringe
 * created is already a talent essence carrying this same talent.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class TestSubjectTalentEffect : AbstractTalentEffect
{
    public LocalizedString notificationContent;
    protected override async Task OnAfterItemUsedOnThisCreature(ItemInstance itemUsed)
    {
        if (itemUsed.ItemEffect is EmptySyringeItemEffect itemEffect && !HasExtractedTestSubject(itemEffect))
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }

    bool HasExtractedTestSubject(EmptySyringeItemEffect syringeItemEffect)
    {
        // All three conditions must hold for this to return true. A non-essence item, a non-talent
        // essence or a different talent each return false, so the message still shows.
        if (syringeItemEffect.createdEssence.ItemEffect is EssenceItemEffect essenceItemEffect &&
            essenceItemEffect.essenceType == EssenceItemEffect.EssenceType.Talent && //Talent essence has been created
            essenceItemEffect.talentToInfuse.TalentEffect is TestSubjectTalentEffect) //Essence already has this talent
        {
            return true;
        }
        return false;
    }
}
