/*
 * Spawns full-screen overlay images from a prefab, tweens their alpha, and counts live overlays so
 * IsFading reports whether any exist. FadeIn leaves its overlay opaque and returns it; the caller
 * must pass it to DestroyFade to remove it and decrement the count. FadeOut starts opaque, fades
 * to clear, then destroys its own overlay. The count is reset to zero on every scene load.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FadeManager : MonoBehaviour
{
    /// <summary>
    /// Incremented in InstantiateImage and decremented in DestroyFade.
    /// </summary>
    static int numberOfFades;
    public static bool IsFading => numberOfFades > 0;
    
    /// <summary>
    /// Runs once after the first scene loads; the subscribed handler then fires on every later
    /// load.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    private static void SubscribeToSceneLoad()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        numberOfFades = 0;
    }

    public static async UniTask FadeOut(float duration, bool raycastTarget = true)
    {
        try
        {
            Image globalOverlayDarkPanel = InstantiateImage(raycastTarget);

            await globalOverlayDarkPanel.DOFade(0f, duration).From(1).SetEase(Ease.InSine).AsyncWaitForCompletion()
                .AsUniTask();

            // The Unity null check catches an overlay that was destroyed during the await, for
            // example by a scene change.
            if (globalOverlayDarkPanel == null) return;

            DestroyFade(globalOverlayDarkPanel);
        }
        catch (Exception _e)
        {
            Debug.LogError(_e);
        }
    }

    public static async UniTask<Image> FadeIn(float duration, bool raycastTarget = true, bool ignoreTimeScale = true)
    {
        Image globalOverlayDarkPanel = InstantiateImage(raycastTarget);
        
        await globalOverlayDarkPanel.DOFade(1, duration).From(0).SetEase(Ease.OutSine).SetUpdate(ignoreTimeScale).AsyncWaitForCompletion()
            .AsUniTask();

        return globalOverlayDarkPanel;
    }

    /// <summary>
    /// Destroys the image's parent, so the image must sit directly under the prefab root. A null
    /// argument returns without touching the count.
    /// </summary>
    public static void DestroyFade(Image spawnedFade)
    {
        if (spawnedFade == null)
            return;
        Destroy(spawnedFade.gameObject.transform.parent.gameObject);
        numberOfFades--;
    }

    private static Image InstantiateImage(bool raycastTarget)
    {
        Image globalOverlayDarkPanel =
            Instantiate(ConstantsManager.BattleConfig.fadePrefab).GetComponentInChildren<Image>(true);
        // The random suffix from 0 to 998 tells spawned overlays apart in the hierarchy.
        globalOverlayDarkPanel.transform.parent.gameObject.name = globalOverlayDarkPanel.gameObject.name + $" {UnityEngine.Random.Range(0, 999)}";
        globalOverlayDarkPanel.gameObject.SetActive(true);
        globalOverlayDarkPanel.raycastTarget = raycastTarget;
        numberOfFades++;
        return globalOverlayDarkPanel;
    }
}
