/*
 * Item effect that permanently gives the target a talent or an attack as a mutation, after
 * charging it some health. OnUseItem checks ownership, refuses duplicates, and refuses damage that
 * would kill the player's last creature outside battle. It then deals the damage, counts the
 * infusion in the save for an achievement, and adds the mutation only if the target survived. At
 * battle end, the item's stored ability runs its own end-of-battle hook, and a stored attack also
 * gets its uses refilled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DisplayScripts;
using UnityEngine;
using UnityEngine.Localization;

namespace CardEffectsScripts.TalentsScripts.Items
{
    public class EssenceItemEffect : AbstractItemEffect, IBattleEndOutsideOfBoard
    {
        public enum EssenceType
        {
            Talent,
            Attack
        }

        /// <summary>
        /// Health cost comes from the current difficulty; zero or less skips both the damage and
        /// the last-creature check.
        /// </summary>
        private int Damage => DifficultyConfig.CurrentDifficulty.syringeInfuseDamage;

        public TalentInstance talentToInfuse;
        public AttackInstance attackToInfuse;
        public LocalizedString abilityAlreadyPresentMessage;

        public EssenceType essenceType;
        public VfxDataScriptableObject vfx;

        public bool workOnEnemies;

        protected override async Task<bool> OnUseItem()
        {
            if (IsItemUsableByThisPlayerOnTarget(Target))
            {
                // Duplicates are matched by data asset, so an ability the creature already has
                // from any source is refused before any health is taken.
                if (DoesTargetAlreadyHaveAbility())
                {
                    await WindowManager.DisplayOkInformation(abilityAlreadyPresentMessage);
                    return false;
                }

                if (Damage > 0)
                {
                    if (DealDamageItemEffect.IsDamageGoingToKillLastPlayerCreatureOutsideOfBattle(Target, Damage))
                    {
                        Debug.Log("Can't kill the last player creature outside of battle!");
                        SoundsManager.PlaySound(SoundsManager.SoundsHolder.wrongAction);
                        return false;
                    }

                    await EffectsAPI.DamageCreatureWithoutAttackAnimation(Target, Damage);
                }

                // Counted once damage has been applied, even if that damage then kills the target;
                // the achievement check runs on every use from the tenth onward.
                SaveManager.SetValue("numberOfEssenceInfused",
                    SaveManager.GetValue<int>("numberOfEssenceInfused", 0) + 1);
                if (SaveManager.GetValue<int>("numberOfEssenceInfused", 0) >= 10)
                    AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.UseSyringesALot);

                // A target killed by the cost still counts as a successful use, but receives no
                // mutation.
                if (Target.CurrentHealth <= 0)
                    return true;

                // The mutation constructors keep the given instance, so the creature's new ability
                // is the same object as talentToInfuse or attackToInfuse.
                if (essenceType == EssenceType.Talent)
                    Target.Mutations.Add(new TalentMutation(Target, talentToInfuse));

                else if (essenceType == EssenceType.Attack)
                    Target.Mutations.Add(new AttackMutation(Target, attackToInfuse));

                else
                    Debug.LogError("EssenceItemEffect: No talent or attack to infuse");

                Target.RefreshAchievements();
                SoundsManager.PlaySound(SoundsManager.SoundsHolder.infuseEssence);
                EffectsAPI.PlayVfx(vfx, Target);


                return true;
            }

            await WindowManager.DisplayOkWarning(ConstantsManager.BattleConfig.cantUseItemOnThisCreatureWarning);
            return false;
        }

        /// <summary>
        /// Any essence type other than Talent or Attack is reported as not present.
        /// </summary>
        private bool DoesTargetAlreadyHaveAbility()
        {
            if (essenceType == EssenceType.Talent)
                return Target.TalentInstances.Exists(x => x.TalentData == talentToInfuse.TalentData);
            else
                return essenceType == EssenceType.Attack &&
                       Target.AttackInstances.Exists(x => x.AttackData == attackToInfuse.AttackData);
        }

        /// <summary>
        /// The text shows the health cost only for a usable target with a positive cost; for
        /// example, a cost of 3 gives a red "-3" followed by the hp sprite.
        /// </summary>
        public override string GetArrowTextCreatureHover(CreatureInstance hoveredCreature)
        {
            BattleManager battleManager = hoveredCreature.CurrentPlayerState?.BattleState?.BattleManager;

            if (IsItemUsableByThisPlayerOnTarget(hoveredCreature))
            {
                if (Damage > 0)
                    return $"<color=red>-{Damage}<sprite name=hp></color>";
            }

            else
            {
                return "";
            }

            return "";
        }

        public override List<AttackInstance> GetAttacksToDisplay()
        {
            if (essenceType == EssenceType.Attack)
                return new List<AttackInstance> { attackToInfuse };

            return base.GetAttacksToDisplay();
        }

        public override List<TalentInstance> GetTalentsToDisplay()
        {
            if (essenceType == EssenceType.Talent)
                return new List<TalentInstance> { talentToInfuse };
            return base.GetTalentsToDisplay();
        }


        /// <summary>
        /// With no battle manager reachable from the creature, any creature qualifies. In battle,
        /// the creature must share the item holder's player state unless workOnEnemies is set.
        /// </summary>
        private bool IsItemUsableByThisPlayerOnTarget(CreatureInstance creature)
        {
            if (creature.CurrentPlayerState?.BattleState?.BattleManager == null)
                return true;

            return ItemInstance.CurrentPlayerState == creature.CurrentPlayerState || workOnEnemies;
        }

        public override bool IsInfiniteUse()
        {
            return false;
        }

        private bool DoesTargetHaveTestSubjectTalent()
        {
            return Target.TalentInstances.Any(x => x.TalentEffect is TestSubjectTalentEffect && x.CanUseTalent);
        }

        async Task IBattleEndOutsideOfBoard.OnBattleEndOutsideOfBoard(BattleState battleState)
        {
            if (essenceType == EssenceType.Attack)
                if (attackToInfuse != null)
                {
                    attackToInfuse.CurrentNumberOfUses = attackToInfuse.MaxNumberOfUses;

                    if (attackToInfuse.AttackEffect is IBattleEndOutsideOfBoard onBattleEnd)
                        await onBattleEnd.OnBattleEndOutsideOfBoard(battleState);
                }

            // Talents only get their end-of-battle hook forwarded; attacks have already been
            // handled above.
            if (essenceType != EssenceType.Talent)
                return;

            // Don't reset the max uses of talents, because talents don't work like attacks, reseting them makes no sense.
            if (talentToInfuse != null)
                if (talentToInfuse.TalentEffect is IBattleEndOutsideOfBoard onBattleEnd)
                    await onBattleEnd.OnBattleEndOutsideOfBoard(battleState);
        }
    }
}
