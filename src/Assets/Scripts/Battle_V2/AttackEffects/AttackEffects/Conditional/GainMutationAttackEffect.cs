/*
 * Optionally damages the owner, and if it survives, tries to give it one random attack or talent
 * mutation, then shows a success or failure message. A random roll chooses which kind is tried
 * first, and if that kind yields nothing the other kind is tried. No try is made once the owner
 * already has the configured maximum of attack and talent mutations. The chosen ability's name is
 * written into the notification string before it is shown.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class GainMutationAttackEffect : AbstractAttackEffect
{
    public bool damageSelf = true;
    public int damage = 1;
    
    public LocalizedString notificationContent;
    
    protected override async Task OnUseAttack()
    {
        await PlayStatusAttackAnimation(true);

        if (damageSelf)
        {
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(AttackOwner, damage);
        }

        // Stops silently if the self-damage knocked the owner out, so no mutation or message
        // follows.
        if (AttackOwner.CurrentHealth <= 0) return;
        
        var randomForMutationType = RandomManager.RandomFloat(0,1);
        // This one generator instance is passed to every pick made during this use.
        var seededNumberGenerator = new SeededNumberGenerator(null);
        
        bool gainedRandomMutation = false;
        // Only attack and talent mutations count toward the cap; e.g. with a cap of 2 and two such
        // mutations already present, both tries are skipped and the failure message is shown.
        if (AttackOwner.Mutations.Count((x) => x is AttackMutation || x is TalentMutation) < ConstantsManager.BattleConfig.maxMutationsForAbilitiesThatGiveMutations)
        {
            // A roll above 0.5 tries an attack first; any other roll tries a talent first.
            if (randomForMutationType > 0.5f)
            {
                var randomAttack = TryGetRandomAttack(seededNumberGenerator);

                if (randomAttack != null)
                {
                    ApplyAttackMutation(randomAttack);
                    gainedRandomMutation = true;
                }
                else
                {
                    var randomTalent = TryGetRandomTalent(seededNumberGenerator);
                    
                    if (randomTalent != null)
                    {
                        ApplyTalentMutation(randomTalent);
                        gainedRandomMutation = true;
                    }
                }
            }
            else
            {
                var randomTalent = TryGetRandomTalent(seededNumberGenerator);
                    
                if (randomTalent != null)
                {
                    ApplyTalentMutation(randomTalent);
                    gainedRandomMutation = true;
                }
                else
                {
                    var randomAttack = TryGetRandomAttack(seededNumberGenerator);

                    if (randomAttack != null)
                    {
                        ApplyAttackMutation(randomAttack);
                        gainedRandomMutation = true;
                    }
                }
            }
        }

        if (gainedRandomMutation)
        {
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
        else
        {
            await EffectsAPI.ShowDialogueMessage(ConstantsManager.BattleConfig.cantGetMoreMutationsTalentMessage);
        }
    }

    private TalentScriptableObject TryGetRandomTalent(SeededNumberGenerator seededNumberGenerator)
    {
        // Passes the owner's current talents and its DangerLevel to the picker.
        var randomTalent = DiaryEventAPI.GetRandomTalent(seededNumberGenerator, AttackOwner.TalentInstances.ConvertAll(x => x.TalentData), AttackOwner.DangerLevel);
        return randomTalent;
    }

    private AttackScriptableObject TryGetRandomAttack(SeededNumberGenerator seededNumberGenerator)
    {
        // Uses the highest dangerLevel among the owner's current attacks as the limit; e.g.
        // attacks of level 2 and 4 give 4, and with no attacks it stays 0.
        int maxPossibleDangerLevelOfMoves = 0;

        foreach (var attack in AttackOwner.AttackInstances)
        {
            if (maxPossibleDangerLevelOfMoves < attack.AttackData.dangerLevel)
            {
                maxPossibleDangerLevelOfMoves = attack.AttackData.dangerLevel;
            }
        }
        
        var randomMove = DiaryEventAPI.GetRandomMove(seededNumberGenerator, AttackOwner.AttackInstances.ConvertAll(x => x.AttackData), maxPossibleDangerLevelOfMoves);
        return randomMove;
    }

    private void ApplyTalentMutation(TalentScriptableObject randomTalent)
    {
        AttackOwner.Mutations.Add(new TalentMutation(AttackOwner, randomTalent));
        
        // The name goes into notificationContent itself, so the later success message shows it.
        global::EffectsAPI.SetLocalizedStringVariable(notificationContent, "ability", randomTalent.TalentName);
    }

    private void ApplyAttackMutation(AttackScriptableObject randomAttack)
    {
        AttackOwner.Mutations.Add(new AttackMutation(AttackOwner, randomAttack));
        
        global::EffectsAPI.SetLocalizedStringVariable(notificationContent, "ability", randomAttack.AttackName);
    }
}
