/*
 * At the end of each turn, shows the notification and then knocks the owning creature out: its
 * health is set to zero and it takes damage equal to its max health.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class FragileTalentEffect : AbstractTalentEffect
    {
        public LocalizedString notificationContent;

        protected override async Task OnEndTurn()
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
            TalentOwner.CurrentHealth = 0;
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(TalentOwner, TalentOwner.MaxHealth);
        }
    }
