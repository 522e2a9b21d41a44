using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

public class UndyingTalentEffect : AbstractTalentEffect
{
    public bool resurrectWithHalfHealth = true;
    public LocalizedString notificationContent;

    protected override async Task OnBeforeThisCreatureDies(DamageContext coupDeGrace)
    {
        await EffectsAPI.ShowDialogueMessageAfterCurrentAttackSequence(notificationContent);

        var resurrectedPrimeapp = EffectsAPI.GenerateTemporaryCreature(TalentOwner);

        resurrectedPrimeapp.IsTemporary = TalentOwner.IsTemporary; //Primeapps that join the player through events should only stay for the duration of the event.

        if (resurrectWithHalfHealth)
        {
            resurrectedPrimeapp.CurrentHealth = Mathf.CeilToInt(TalentOwner.MaxHealth/2f);
        }
        else
        {
            resurrectedPrimeapp.CurrentHealth = TalentOwner.MaxHealth;
        }

        var duplicateTalent = resurrectedPrimeapp.TalentInstances.Find(t => t.TalentData == TalentInstance.TalentData);
        resurrectedPrimeapp.RemoveTalent(duplicateTalent);

        resurrectedPrimeapp.ClearTokens();

        var placementPosition = TalentOwnerPlayerState.GetCreatureSlotId(TalentOwner);

        var battleManager = TalentOwnerPlayerState.BattleState.BattleManager;

        TalentOwnerPlayerState.BoardCreatures.Remove(placementPosition);

        battleManager.boardDisplayManager.HideCreature(TalentOwner);

        TalentOwner.IsTemporary = true; //The owner is temporary because if it we Undy to an enemy's side, it will still add the spot as a reward and we don't want that
        await battleManager.PlaceCardToBoard(TalentOwnerPlayerState, resurrectedPrimeapp, placementPosition);
    }
}
