/*
 * Gives the player fishItem as the owner retreats.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class PescadorTalentEffect : AbstractTalentEffect
{
    public ItemScriptableObject fishItem;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeRetreatThisCreature()
    {
        await EffectsAPI.AddItem(fishItem);
    }
}
