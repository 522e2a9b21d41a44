/*
 * Briefly freezes gameplay on a hit by dropping Time.timeScale to 0.001 for a real-time duration.
 * When the player isn't using the mouse, it also rumbles the current gamepad for 0.15 s. Both
 * coroutines run on the Instance set in Awake, which the static methods need.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class HitPauseManager : MonoBehaviour
{
    public static HitPauseManager Instance;

    private static Coroutine vibrationCoroutine;

    private void Awake()
    {
        Instance = this;
    }

    public static void HitFreeze(float duration = .03f)
    {
        Instance.StartCoroutine(HitFreezeRoutine(duration));

        if (InputManager.Instance != null)
        {
            if (!InputManager.Instance.IsUsingMouse)
                VibrateController(.2f, .3f);
        }
    }

    private static IEnumerator HitFreezeRoutine (float duration)
    {
        // Leaves a full pause at time scale 0 untouched.
        if (Time.timeScale == 0) yield break;

        Time.timeScale = 0.001f;
        yield return new WaitForSecondsRealtime(duration);
        
        // Restores normal speed only if the scale is still the freeze value, so a scale set by
        // other code during the freeze is kept. With overlapping freezes, the first to end
        // restores 1.
        if(Mathf.Approximately(Time.timeScale, 0.001f))
            Time.timeScale = 1;
    }
    
    public static void VibrateController(float lowFrequency, float highFrequency)
    {
        if (Gamepad.current != null)
        {
            // Stops the previous rumble so that a new call restarts the 0.15 s window.
            if (vibrationCoroutine != null)
                Instance.StopCoroutine(vibrationCoroutine);
            vibrationCoroutine = Instance.StartCoroutine(VibrationRoutine(lowFrequency, highFrequency));
        }
    }

    private static IEnumerator VibrationRoutine(float lowFrequency, float highFrequency)
    {
        if (Gamepad.current != null)
            Gamepad.current.SetMotorSpeeds(lowFrequency, highFrequency);

        yield return new WaitForSecondsRealtime(.15f);

        if (Gamepad.current != null)
            Gamepad.current.SetMotorSpeeds(0f, 0f);
    }
}
