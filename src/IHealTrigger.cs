/*
 * Async hooks after receiving a heal, in battle and outside of battle.
 */
using System.Threading.Tasks;

public interface IHealTrigger
{
    Task OnAfterReceivedHeal(HealContext healContext);
    Task OnAfterReceivedHealOutsideOfBattle(HealContext healContext);
}
