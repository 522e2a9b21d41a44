/*
 * Before the owning creature retreats, raises the whistle usage by one and then shows the
 * notification.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class FreeRetreatTalentEffect : AbstractTalentEffect
    {
        public LocalizedString notificationContent;

        protected override async Task OnBeforeRetreatThisCreature()
        {
            EffectsAPI.IncreaseWhistleUsage(1);
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
