/*
 * Writes the run clock as hh:mm:ss each frame. TimeSpan.Hours drops whole days, so 25 h 3 min
 * shows 01:03:00, and any exception is ignored.
 */
using TMPro;
using UnityEngine;

public class RunDurationDisplayer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI timerTextDisplay;
    void Update()
    {
        try
        {

        var elapsedTime = RunDurationManager.GetRunDuration();
        var formattedTime = string.Format("{0:00}:{1:00}:{2:00}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds);
        timerTextDisplay.text = formattedTime;
        }
        catch
        {

        }
    }
}
