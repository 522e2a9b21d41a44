/*
 * At each battle start, adds immuneTalent to the owning creature and starts a countdown from
 * turnsToTransorm. At the end of each turn the countdown drops by one. The remaining count is
 * written into the talent description and chooses one of three messages. When the count reaches 0,
 * Transform is awaited.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class IncubatingTalentEffect : AbstractTalentEffect
    {
        public TalentScriptableObject immuneTalent;
        /// <summary>
        /// Serialized by Unity; reset to turnsToTransorm at every battle start.
        /// </summary>
        [SerializeField]
        private int turnsLeft = 0;
        public int turnsToTransorm = 3;
        public LocalizedString closerToTransformingNotification;
        public LocalizedString almostTransformingNotification;
        public LocalizedString transformNotification;

        protected override Task OnBattleStart(BattleState battleState)
        {
            TalentOwner.AddNonMutationTalent(new TalentInstance(immuneTalent, TalentOwner, false));
            turnsLeft = turnsToTransorm;
            // Fills the description's turns_left variable so the displayed count matches from the
            // first turn.
            TalentInstance.SetDescriptionVariable("turns_left", turnsLeft.ToString());
            return Task.CompletedTask;
        }

        protected override async Task OnEndTurn()
        {
            turnsLeft--;
            TalentInstance.SetDescriptionVariable("turns_left", turnsLeft.ToString());

            // Example with turnsToTransorm 3: the first end turn gives 2 and the closer message,
            // then 1 and the almost message, then 0 with the transform message and Transform.
            // Later turns drop below 0 and show the transform message again without calling
            // Transform.
            if (turnsLeft >= 2)
            {
                await EffectsAPI.ShowDialogueMessage(closerToTransformingNotification);
            }
            else if (turnsLeft >= 1)
            {
                await EffectsAPI.ShowDialogueMessage(almostTransformingNotification);
            }
            else
            {
                await EffectsAPI.ShowDialogueMessage(transformNotification);
            }

            if (turnsLeft == 0)
            {
                await Transform();
            }
        }

        private async Task Transform()
        {
            await UniTask.Delay(1);
        }

        protected override int GetEndTurnPriority()
        {
            return -9999;
        }
    }
