using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// This class is used to create an empty syringe item that can extract a creature's talent as an essence talent item.
/// </summary>
public class EmptySyringeItemEffect : AbstractItemEffect
{
    public LocalizedString warningTitle;
    public LocalizedString extractionWarning;
    public LocalizedString proceedOption;
    public LocalizedString cancelOption;
    public LocalizedString chooseAnEssenceToKeep;
    public VfxDataScriptableObject vfx;
    public bool workOnEnemies;
    public int maxDangerLevel = 3;
    public bool isInfiniteUse;
    
    private int DamageAmount => DifficultyConfig.CurrentDifficulty.syringeExtractDamage;

    public ItemInstance createdEssence;
    
    protected override async Task<bool> OnUseItem()
    {
        if(IsItemUsableByThisPlayerOnTarget(Target))
        {
            var success = await ExtractEssence(Target);
            if(success)
            {
                AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.UseEmptySyringe);
            }
            return success;
        }
        
        await WindowManager.DisplayOkWarning(ConstantsManager.BattleConfig.cantUseItemOnThisCreatureWarning);
            
        return false;
    }

    private async Task<bool> ExtractEssence(CreatureInstance selectedCreature)
    {
        var EventAPI = new DiaryEventAPI();
        if(selectedCreature == null || (selectedCreature.TalentInstances.Count == 0 && selectedCreature.AttackInstances.Count == 0))
        {
            return false; // no talents to extract, or no target
        }
        
        // show a confirmation window
        EffectsAPI.SetLocalizedStringVariable(extractionWarning, "creature", selectedCreature.CreatureName);
        EffectsAPI.SetLocalizedStringVariable(extractionWarning, "damage", DamageAmount.ToString());
        
        if(DamageAmount > 0)
        {
            if(DealDamageItemEffect.IsDamageGoingToKillLastPlayerCreatureOutsideOfBattle(Target, DamageAmount))
            {
                Debug.Log("Can't kill the last player creature outside of battle!");
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.wrongAction);
                return false;
            }
            
            var selectedOption = await WindowManager.DisplayWindowSelection(
                warningTitle, extractionWarning, ModalWindowBehaviour.StampType.Attention, 
                new[] {cancelOption, proceedOption});
            if (selectedOption != proceedOption)
            {
                return false; // the player didn't confirm the extraction
            }
        }
        
        var collectedEssences = new List<ItemInstance>();
        foreach (var talent in selectedCreature.TalentInstances.ToList())
        {
            if(talent.IsCurse) continue; // skip cursed talents
            var shouldRemoveAbility = DoesTargetHaveTestSubjectTalent(Target) && talent.TalentEffect is not TestSubjectTalentEffect;
            var essence = EventAPI.GenerateTalentEssence(shouldRemoveAbility ? talent.Clone() : talent); // create a talent essence item
            collectedEssences.Add(essence);
        }
        foreach (var attack in selectedCreature.AttackInstances.ToList())
        {
            var essence = EventAPI.GenerateAttackEssence(DoesTargetHaveTestSubjectTalent(Target)
                ? attack.Clone()
                : attack); // create an attack essence item
            collectedEssences.Add(essence);
        }
        
        var menuSettings = new CardSelectionMenu.MenuSettings
        {
            maxNumberOfCards = 1,
            title = chooseAnEssenceToKeep.GetLocalizedString()
        };
        await UniTask.NextFrame(); // wait 1 frame to prevent blocking and locking all modal windows
        var selectedEssences = await EffectsAPI.AskForCardSelection(collectedEssences, menuSettings);
        var selectedEssence = selectedEssences.FirstOrDefault();
        if (selectedEssence != null)
        {
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.emptySyringe);

            await AddItemToPlayerInventory(selectedEssence);

            createdEssence = selectedEssence;
            
            if(DamageAmount > 0)
            {
                await EffectsAPI.DamageCreatureWithoutAttackAnimation(selectedCreature, DamageAmount);
            }
            
            if (selectedEssence.ItemEffect is EssenceItemEffect essenceItemEffect
                && ShouldRemoveAbilityFromTarget(selectedEssence, Target))
            {
                if (essenceItemEffect.essenceType == EssenceItemEffect.EssenceType.Talent 
                    && essenceItemEffect.talentToInfuse != null)
                {
                    selectedCreature.RemoveTalent(essenceItemEffect.talentToInfuse);
                }
                if (essenceItemEffect.essenceType == EssenceItemEffect.EssenceType.Attack
                    && essenceItemEffect.attackToInfuse != null)
                {
                    if (_BattleManager != null)
                    {
                        SelectAttackDecision.UnselectAttack(_BattleManager.BattleState, essenceItemEffect.attackToInfuse);
                    }

                    selectedCreature.RemoveAttack(essenceItemEffect.attackToInfuse);
                }
            }
            
            EffectsAPI.PlayVfx(vfx, selectedCreature);

            return true;
        }

        return false;
    }
    
    public override string GetArrowTextCreatureHover(CreatureInstance hoveredCreature)
    {
        var isSyringeUsableOnTarget = IsItemUsableByThisPlayerOnTarget(hoveredCreature);
        return DamageAmount == 0 ? "" : isSyringeUsableOnTarget ? $"\n<color=red>-{DamageAmount} <sprite name=hp></color>" : "";
    }

    private bool IsItemUsableByThisPlayerOnTarget(CreatureInstance creature)
    {
        if(creature.CurrentPlayerState?.BattleState?.BattleManager == null)
        {
            return true; // if the creature is not in a battle, it can be extracted
        }
        if(ItemInstance.CurrentPlayerState == creature.CurrentPlayerState)
        {
            return true;
        }
        if(workOnEnemies && creature.DangerLevel <= maxDangerLevel)
        {
            return true; // can work on the opponent's player creature
        }
        return false;
    }
    
    private async Task AddItemToPlayerInventory(ItemInstance item)
    {
        if (_BattleManager != null)
        {
            await EffectsAPI.AddItem(item, _BattleManager.BattleState.Player1State);
        }
        else
        {
            RunManager.Instance.PlayerItems.Add(item);
            if (RunManager.Instance.ItemsOutsideBattleMenu.IsMenuOpen)
            {
                RunManager.Instance.ItemsOutsideBattleMenu.AddCardToLeftMenu(item);
            }
        }
    }
    
    private static bool DoesTargetHaveTestSubjectTalent(CreatureInstance target)
    {
        return target.TalentInstances.Any(x => x.TalentEffect is TestSubjectTalentEffect && x.CanUseTalent);
    }
    
    /// <summary>
    /// Check if the selected essence should remove the ability from the target creature, depending on if the target has the test subject talent.
    /// If the target has the test subject talent, only the test subject talent itself is removed; other abilities are kept.
    /// </summary>
    public static bool ShouldRemoveAbilityFromTarget(ItemInstance selectedEssence, CreatureInstance target)
    {
        if (DoesTargetHaveTestSubjectTalent(target))
        {
            var essenceItemEffect = selectedEssence.ItemEffect as EssenceItemEffect;
            // Only the test subject talent itself was not cloned, so only it is removed
            if (essenceItemEffect.essenceType == EssenceItemEffect.EssenceType.Talent && essenceItemEffect.talentToInfuse != null &&
                essenceItemEffect.talentToInfuse.TalentEffect is TestSubjectTalentEffect)
            {
                return true;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Overriding the IsInfiniteUse method to return true if the item is set to be infinitely usable.
    /// </summary>
    /// <returns>True if the item is set to be infinitely usable.</returns>
    public override bool IsInfiniteUse()
    {
        return isInfiniteUse;
    }
}
