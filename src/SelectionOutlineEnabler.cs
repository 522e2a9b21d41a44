/*
 * Highlights a UI element on hover or selection by fading in its outline Image and activating
 * extra objects. If a visual effect is assigned, it also plays that effect with a looping hover
 * sound, and all of this reverses on exit or deselect. Start wires these handlers into the
 * assigned EventTrigger, and clicks, submits and disabling stop the sound outright. Without an
 * EventTrigger, the public enable and disable methods must be called from elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.DeAudio;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.VFX;
using Sirenix.Utilities;

public class SelectionOutlineEnabler : MonoBehaviour
{
    public float fadeInDuration = 0.25f;
    public float fadeOutDuration = 0.25f;
    public List<GameObject> objectsToEnable = new List<GameObject>();
    /// <summary>
    /// When true, DisableOutlineAlpha does nothing, so the outline, objects and effect stay on once
    /// shown.
    /// </summary>
    public bool stayOutlined = false;
    public VisualEffect visualEffectOnMouseOver;

    [SerializeField] EventTrigger eventTrigger;
    Image outlineImage;
    Tween alphaTween;
    DeAudioSource visualEffectSoundSource;

    void Start()
    {
        outlineImage = GetComponent<Image>();

        // The six entries are appended to the trigger's list, so entries already on it remain.
        if (eventTrigger != null)
        {
            AddEventTrigger(EventTriggerType.PointerEnter, (BaseEventData) => {
                EnableOutlineAlpha();
            });
            AddEventTrigger(EventTriggerType.PointerExit, (BaseEventData) => {
                DisableOutlineAlpha();
            });
            AddEventTrigger(EventTriggerType.Select, (BaseEventData) => {
                EnableOutlineAlpha();
            });
            AddEventTrigger(EventTriggerType.Deselect, (BaseEventData) => {
                DisableOutlineAlpha();
            });
            AddEventTrigger(EventTriggerType.PointerClick, (BaseEventData) => {
                OnButtonClick();
            });
            AddEventTrigger(EventTriggerType.Submit, (BaseEventData) => {
                OnButtonClick();
            });
        }
    }

    void AddEventTrigger(EventTriggerType eventType, UnityEngine.Events.UnityAction<BaseEventData> action)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = eventType;
        entry.callback.AddListener(action);
        eventTrigger.triggers.Add(entry);
    }
    
    public void EnableOutlineAlpha()
    {
        // Killing without completing lets the new fade start from the current alpha, so a quick
        // re-enter reverses smoothly.
        alphaTween?.Kill(false);
        alphaTween = outlineImage.DOFade(1, fadeInDuration);
        foreach (var obj in objectsToEnable)
        {
            obj.SetActive(true);
        }
        if(visualEffectOnMouseOver != null)
        {
            StartVisualEffect();
        }
    }

    void StartVisualEffect()
    {
        visualEffectOnMouseOver.Play();
        // When the loop clip has no variants, no sound plays but the effect still does.
        if(SoundsManager.SoundsHolder.fightButtonHoverLoop != null && SoundsManager.SoundsHolder.fightButtonHoverLoop.variants.Length > 0)
        {
            // The first hover creates the source with a fade from silence. Later hovers fade the
            // same source back in, until StopSound drops it and the next hover creates a new one.
            if(visualEffectSoundSource == null)
            {
                DeAudioClipData clipData = SoundsManager.SoundsHolder.fightButtonHoverLoop.GetClipData();
                visualEffectSoundSource = DeAudioManager.Play(clipData);
                visualEffectSoundSource.FadeFrom(0, SoundsManager.SoundsHolder.fightButtonHoverFadeInDuration);
            }
            else
            {
                visualEffectSoundSource.FadeIn(SoundsManager.SoundsHolder.fightButtonHoverFadeInDuration);
            }
        }
    }
    
    public void DisableOutlineAlpha()
    {
        if(!stayOutlined)
        {
            alphaTween?.Kill(false);
            alphaTween = outlineImage.DOFade(0, fadeOutDuration);
            foreach (var obj in objectsToEnable)
            {
                obj.SetActive(false);
            }
            if(visualEffectOnMouseOver != null)
            {
                StopVisualEffect();
            }
        }
    }

    void StopVisualEffect()
    {
        visualEffectOnMouseOver.Stop();
        // Fades the loop out but keeps the source for the next hover to reuse.
        visualEffectSoundSource?.FadeOut(SoundsManager.SoundsHolder.fightButtonHoverFadeOutDuration);
    }

    void OnButtonClick()
    {
        StopSound();
    }

    void StopSound()
    {
        if(visualEffectSoundSource != null)
        {
            visualEffectSoundSource.Stop();
            visualEffectSoundSource = null;
        }
    }

    void OnDisable()
    {
        // Stops the loop so it does not keep playing after the element is disabled.
        StopSound();
    }
}
