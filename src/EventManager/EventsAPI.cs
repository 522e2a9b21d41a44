using System.Collections.Generic;
using System.Threading.Tasks;
using DisplayScripts;

// What an event of the event scene (EventManager) may do to the run
public class EventsAPI
{
    public List<CreatureInstance> GetPlayerCreatures()
    {
        return RunManager.Instance.PlayerCreatures;
    }

    public async Task<List<T>> AskForCardSelection<T>(List<T> cards, CardSelectionMenu.MenuSettings menuSettings = null) where T : CardInstance
    {
        return await EventManager.Instance.cardSelectionMenu.AskForCardSelection(cards, menuSettings);
    }

    public void LeaveEvent()
    {
        RunManager.Instance.LeaveEvent();
    }
}
