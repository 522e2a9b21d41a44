/*
 * A diary event asset: a localized name and short description, read in the current locale on each
 * access, two sprites, and the effect that runs the event.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "DiaryEvent", menuName = "ScriptableObjects/Diary Event", order = 1)]
public class DiaryEventScriptableObject : ScriptableObject
{
    [SerializeField] private LocalizedString eventName;
    [SerializeField] private LocalizedString shortDescription;
    [SerializeField] private Sprite illustration;
    [SerializeField] private Sprite smallIcon;

    /// <summary>
    /// SerializeReference lets this abstract-typed field hold any subclass with its own fields.
    /// </summary>
    [SerializeReference] public AbstractDiaryEventBehaviour eventEffect;

    public string EventName => eventName.GetLocalizedString();
    public string ShortDescription => shortDescription.GetLocalizedString();
    public Sprite Illustration => illustration;
    public Sprite SmallIcon => smallIcon;
}
