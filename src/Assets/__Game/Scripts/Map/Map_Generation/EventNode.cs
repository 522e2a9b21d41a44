// A node of the map that plays a diary event
public class EventNode : AbstractMapNode
{
    public DiaryEventScriptableObject diaryEvent;

    public EventNode(DiaryEventScriptableObject diaryEvent)
    {
        this.diaryEvent = diaryEvent;
        icon = ConstantsManager.BattleConfig.eventMapNodeIcon;
    }
}
