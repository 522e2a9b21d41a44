/*
 * Item effect that refills every limited-use attack of the target that is below its maximum uses.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

namespace CardEffectsScripts.TalentsScripts.Items
{
    public class RefreshLimitedUseItemEffect : AbstractItemEffect
    {

        public LocalizedString noMovesToRestoreMessage;
        
        protected override async Task<bool> OnUseItem()
        {
            // The first pass only checks for something to restore. With nothing to restore, the
            // item shows a message and returns false before changing any attack.
            bool hasLimitedUseMove = false;
            foreach (AttackInstance attack in Target.AttackInstances)
            {
                if (attack.IsLimitedUse && attack.CurrentNumberOfUses < attack.MaxNumberOfUses)
                {
                    hasLimitedUseMove = true;
                    break;
                }
            }

            if (!hasLimitedUseMove)
            {
                await WindowManager.DisplayOkInformation(noMovesToRestoreMessage);
                return false;
            }
            
            foreach (AttackInstance attack in Target.AttackInstances)
            {
                if (attack.IsLimitedUse && attack.CurrentNumberOfUses < attack.MaxNumberOfUses)
                {
                    attack.CurrentNumberOfUses = attack.MaxNumberOfUses;
                }
            }

            return true;
        }
    }
}
