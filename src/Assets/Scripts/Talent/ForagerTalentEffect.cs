/*
 * Adds the configured berry item through EffectsAPI each time the owning creature is played, and
 * waits for the add to finish.
 */
using System.Threading.Tasks;
using UnityEngine;
using static EffectsAPI;
using UnityEngine.Localization;

public class ForagerTalentEffect : AbstractTalentEffect
    {
        public ItemScriptableObject berryItem;
        public LocalizedString notificationContent;

        protected override async Task OnThisCreaturePlayed()
        {
            await EffectsAPI.AddItem(berryItem);
        }
    }
