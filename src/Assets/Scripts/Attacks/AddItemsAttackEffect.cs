/*
 * Either deals the attack's damage or only plays the status animation, optionally hurts the
 * attacker itself, and, for a creature that is not on the player-2 side, adds the listed items and
 * shows a notification.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.Localization;

public class AddItemsAttackEffect : AbstractAttackEffect
{
    public List<ItemScriptableObject> items;
    public LocalizedString notificationContent;

    public bool damageSelf;
    public int selfDamageAmount;
    public VfxDataScriptableObject vfxOnSelfDamage;


    protected override async Task OnUseAttack()
    {
        // Damage target
        if (GetDamage() > 0)
        {
            // Any positive damage value takes the normal damage path; zero or less plays only the
            // status animation.
            await base.OnUseAttack();
        }
        else
        {
            await PlayStatusAttackAnimation();
        }

        // Damage attack owner
        if (damageSelf)
        {
            EffectsAPI.PlayVfx(vfxOnSelfDamage, AttackOwner);
            // Self-damage uses the fixed selfDamageAmount rather than the attack's damage and
            // skips the attack animation.
            await EffectsAPI.DamageCreatureWithoutAttackAnimation(AttackOwner, selfDamageAmount);
        }

        // Add items only if the creature is player 1
        if (!AttackOwner.IsPlayer2Creature)
        {
            // A player-2 creature using this move gets neither the items nor the message.
            foreach (ItemScriptableObject item in items)
            {
                await EffectsAPI.AddItem(item);
            }

            // Show dialogue
            await EffectsAPI.ShowDialogueMessage(notificationContent);
        }
    }
}
