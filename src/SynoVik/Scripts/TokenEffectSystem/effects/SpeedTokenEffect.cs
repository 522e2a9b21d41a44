/*
 * Raises the owner's speed by speedBonus times Amount, so 1 with 3 stacks turns 5 into 8.
 */
using UnityEngine.Localization.Settings;
using UnityEngine;

public class SpeedTokenEffect : AbstractTokenEffect
{
    [SerializeField] private int speedBonus = 1;

    protected override void ModifyOwnerSpeed(ref int speed)
    {
        base.ModifyOwnerSpeed(ref speed);
        speed += speedBonus * TokenInstance.Amount;
    }
}
