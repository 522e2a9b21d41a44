using System.Threading.Tasks;
using DisplayScripts;

namespace CardEffectsScripts.TalentsScripts.Items
{
    public class RetreatItemEffect : AbstractItemEffect
    {
        protected override async Task<bool> OnUseItem()
        {
            if (CanRetreat())
            {
                // We need to determine which Display side the retreat request comes from.
                // Display can be on either side and doesn't determine the currently active turn, so we determine the request sender using PlayerState.
                bool isRetreatRequestFromPlayer1 = true;
                if (_BattleManager != null && ItemInstance.CurrentPlayerState != null)
                    isRetreatRequestFromPlayer1 = _BattleManager.BattleState.IsStatePlayer1(ItemInstance.CurrentPlayerState);
                DecisionManager.Instance.RequestRetreat(Target, isRetreatRequestFromPlayer1);
                return true;
            }

            BoardDisplayManager.Instance.PlayRetreatBlockedAnimation(Target);
            return false;
        }

        private bool CanRetreat()
        {
            if (Target == null || Target.IsPlayer2Creature)
                return false;

            return RetreatWhistleManager.Instance.IsCreatureRetreatable(Target);
        }
    }
}
