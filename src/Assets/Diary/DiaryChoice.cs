/*
 * Holds the localized label of one option that a diary event offers the player.
 */
using UnityEngine;

public class DiaryChoice
{
    private UnityEngine.Localization.LocalizedString choiceText;
	public UnityEngine.Localization.LocalizedString ChoiceText => choiceText;

    public DiaryChoice(UnityEngine.Localization.LocalizedString _choiceText){
        choiceText = _choiceText;
	}
}
