/*
 * For numberOfHits rounds, plays the status animation and adds one token to an enemy picked at
 * random.
 */
using System.Threading.Tasks;
using UnityEngine;

public class DoomAttackEffect : AbstractAttackEffect
{
    public int numberOfHits = 5;

    public TokenScriptableObject token;
    
    protected override async Task OnUseAttack()
    {
        var potentialEnemies = EffectsAPI.GetCreatureEnemies(AttackOwner);
        for (var i = 0; i < numberOfHits; i++)
        {
            // The enemy list is read once before the loop, and every pick comes from it.
            var target = potentialEnemies.GetRandomElement();
            await PlayStatusAttackAnimation(true);
            
            await EffectsAPI.AddToken(target, token);
        }
        
    }
}
