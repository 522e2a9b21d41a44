/*
 * Performs the base attack baseNumberOfHits times, with a chance of bonusHits extra hits.
 */
using System.Threading.Tasks;
using UnityEngine.Localization;

public class MultiHitRandomAttackEffect : AbstractAttackEffect
{
    public int baseNumberOfHits = 2;
    public int bonusHits = 1;
    public float extraHitChance = 0.5f;
    public LocalizedString notificationContent;
    protected override async Task OnUseAttack()
    {
        int hits;
        // A roll at or below extraHitChance grants the extra hits. With the defaults of 0.5, 2 and
        // 1, the attack hits either 2 or 3 times.
        if (RandomManager.RandomFloat(0, 1f) > extraHitChance)
        {
            hits = baseNumberOfHits;
        }
        else
        {
            hits = baseNumberOfHits + bonusHits;
        }

        for (int i = 0; i < hits; i++)
        {
            await base.OnUseAttack();
        }
    }
}
