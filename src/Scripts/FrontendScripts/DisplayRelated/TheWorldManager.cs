/*
 * Drives four full-screen material effects during battle. Each frame it checks the board for the
 * conditions behind each effect. When a condition starts or stops, it fades that material's
 * _OverallOpacity in or out with tweens tracked per material. A sound plays when a fade-in starts,
 * and it will not play again until a fade-out for that material has completed. PlayTheWorldEffect
 * separately runs a positioned progress animation on the first material. The static
 * disableVisualEffects flag forces every effect to read as inactive. OnDestroy kills pending
 * tweens and zeroes all opacities.
 */
using System.Collections.Generic;
using System.Linq;
using DG.DeAudio;
using DG.Tweening;
using DisplayScripts;
using UnityEngine;

public class SpecialBattleGraphicalEffectsManager : MonoBehaviour
{

    [SerializeField]
    public Material theWorldMaterial;
    [SerializeField]
    public Material mysticPresenceMaterial;
    [SerializeField]
    public Material reverseWorldMaterial;
    [SerializeField]
    public Material completeHypnosisMaterial;

    [SerializeField]
    BattleManager battleManager;

    [SerializeField]
    TalentScriptableObject mysticPresenceTalent;
    [SerializeField]
    CreatureScriptableObject perfectSon;
    
    [SerializeField]
    UnityEngine.VFX.VisualEffect mysticPresenceParticles;
    public float theWorldAnimationDuration = 1.25f;

    public Ease theWorldEase = Ease.Linear;

    /// <summary>
    /// Both tween maps are keyed by material name, not by the effect key used in lastEffectStates.
    /// </summary>
    Dictionary<string, Tween> reduceOpacityTweens = new Dictionary<string, Tween>();
    Dictionary<string, Tween> increaseOpacityTweens = new Dictionary<string, Tween>();

    /// <summary>
    /// The last state seen for each effect, so fades start only on transitions instead of every
    /// frame.
    /// </summary>
    Dictionary<string, bool> lastEffectStates = new Dictionary<string, bool>();

    /// <summary>
    /// Sounds already played for a fade-in. A sound is removed when a fade-out for that material
    /// completes, which allows it to play again.
    /// </summary>
    HashSet<DeAudioClipDataVariant> playedSounds = new HashSet<DeAudioClipDataVariant>();

    BoardDisplayManager boardDisplayManager;
    /// <summary>
    /// Static, so setting it affects every instance. Active effects then fade out on the next
    /// Update.
    /// </summary>
    public static bool disableVisualEffects;

    void Start()
    {
        boardDisplayManager = BoardDisplayManager.Instance;

        // Starting each effect hidden with a stored state of false means the first Update fades in
        // anything already active.
        InitializeEffectState("TheWorld", theWorldMaterial);
        InitializeEffectState("MysticPresence", mysticPresenceMaterial);
        InitializeEffectState("ReverseWorld", reverseWorldMaterial);
        InitializeEffectState("CompleteHypnosis", completeHypnosisMaterial);
    }

    void Update()
    {
        UpdateEffectIfStateChanged("TheWorld", theWorldMaterial, IsTalentOnBoardAndActive(ConstantsManager.BattleConfig.theWorldTalent));
        UpdateEffectIfStateChanged("MysticPresence", mysticPresenceMaterial, IsTalentOnBoardAndActive(mysticPresenceTalent), SoundsManager.SoundsHolder.mysticPresence);
        UpdateEffectIfStateChanged("ReverseWorld", reverseWorldMaterial, IsTalentOnBoardAndActive(ConstantsManager.BattleConfig.reverseWorldTalent), SoundsManager.SoundsHolder.invertedWorld);
        UpdateEffectIfStateChanged("CompleteHypnosis", completeHypnosisMaterial, IsCompleteHypnosisOnBoard(), SoundsManager.SoundsHolder.completeHypnosis);

        // The particles are toggled directly each frame instead of fading, and the shader gets the
        // current screen size so it follows resolution changes.
        bool shouldShowMysticPresence = IsTalentOnBoardAndActive(mysticPresenceTalent) && !disableVisualEffects; 
        mysticPresenceParticles.gameObject.SetActive(shouldShowMysticPresence);
        if (shouldShowMysticPresence)
        {
            mysticPresenceParticles.SetVector2("Screen Dimensions", new Vector2(Screen.width, Screen.height));
        }
    }

    void InitializeEffectState(string effectKey, Material material)
    {
        lastEffectStates[effectKey] = false;
        material?.SetFloat("_OverallOpacity", 0);
    }

    void UpdateEffectIfStateChanged(string effectKey, Material material, bool isActive, DeAudioClipDataVariant soundToPlay = null)
    {
        if (material == null) return;

        bool wasActive = lastEffectStates.GetValueOrDefault(effectKey, false);
        
        // A disabled effect is treated as inactive, so an effect that is showing fades out instead
        // of staying on.
        if (isActive && disableVisualEffects)
            isActive = false;

        if (wasActive != isActive)
        {
            lastEffectStates[effectKey] = isActive;
            UpdateEffectOpacityMaterial("_OverallOpacity", isActive, material, soundToPlay);
        }
    }

    public void PlayTheWorldEffect(CreatureInstance talentOwner)
    {
        if (theWorldMaterial == null) return;
        if (disableVisualEffects) return;

        theWorldMaterial.SetFloat("_OverallOpacity", 1);

        theWorldMaterial
            .DOFloat(1, "_EffectProgress", theWorldAnimationDuration)
            .From(0)
            .SetEase(theWorldEase);

        // Turns the card's world position into a normalized screen position. For example, screen
        // point (960, 540) on a 1920x1080 screen becomes (0.5, 0.5).
        var ownerRectSize = boardDisplayManager.GetCardRectTransform(talentOwner);
        Vector2 pos = Camera.main.WorldToScreenPoint(ownerRectSize.position);
        pos.x /= Screen.width;
        pos.y /= Screen.height;

        theWorldMaterial.SetVector("_EffectPosition", pos);

        SoundsManager.PlaySound(SoundsManager.SoundsHolder.theWorld);
    }

    public void StopTheWorldEffect()
    {
        theWorldMaterial.SetFloat("_OverallOpacity", 0);
        theWorldMaterial.SetFloat("_EffectProgress", 0);
    }

    bool IsTalentOnBoardAndActive(TalentScriptableObject talentToCheck)
    {
        if (battleManager.Progress == BattleManager.BattleProgress.BattleEnded)
            return false;

        // Checks the creatures of both players, and counts only a talent instance whose
        // CanUseTalent is true.
        return battleManager.BattleState.Player1State.BoardCreatures
            .Concat(battleManager.BattleState.Player2State.BoardCreatures)
            .Any(x => x.Value.CachedTalentInstances.Any(a => a.TalentData == talentToCheck && a.CanUseTalent));
    }

    bool IsCompleteHypnosisOnBoard()
    {
        if (battleManager.Progress == BattleManager.BattleProgress.BattleEnded)
            return false;

        var enemyCreatures = battleManager.BattleState.Player2State.BoardCreatures;

        // Needs at least two enemy creatures. A lone matching creature returns false, while two or
        // more that are all perfectSon return true.
        if (enemyCreatures.Count <= 1)
            return false;

        if (enemyCreatures.All(x => x.Value.CreatureData == perfectSon))
            return true;

        return false;
    }


    void UpdateEffectOpacityMaterial(string opacityVariableName, bool isTalentActiveOnBoard, Material material, DeAudioClipDataVariant soundToPlayOnStart = null)
    {
        string materialKey = material.name;
        Tween reduceOpacityTween = reduceOpacityTweens.GetValueOrDefault(materialKey);
        Tween increaseOpacityTween = increaseOpacityTweens.GetValueOrDefault(materialKey);

        if (isTalentActiveOnBoard)
        {
            // Kill(true) completes the fade-out before killing it. This snaps opacity to 0 and
            // runs its OnComplete, which frees the sound to play again.
            if (reduceOpacityTween != null && reduceOpacityTween.IsActive())
            {
                reduceOpacityTween.Kill(true);
                reduceOpacityTweens.Remove(materialKey);
            }

            // The 0.99 threshold skips the fade-in when the material is already effectively fully
            // visible.
            if ((increaseOpacityTween == null || !increaseOpacityTween.IsActive()) && material.GetFloat(opacityVariableName) < 0.99f)
            {
                PlaySoundIfNeeded(soundToPlayOnStart);

                // SetUpdate(true) lets the fade run while the game is paused. The 0.2 second delay
                // holds back the fade-in only, not the sound.
                increaseOpacityTween = material
                    .DOFloat(1, opacityVariableName, 1)
                    .SetUpdate(true)
                    .SetDelay(0.2f)
                    .OnComplete(() =>
                    {
                        // Removing itself on completion lets the next state change start a new
                        // tween instead of seeing a finished one.
                        if (increaseOpacityTweens.ContainsKey(materialKey))
                        {
                            increaseOpacityTweens.Remove(materialKey);
                        }
                    });

                increaseOpacityTweens[materialKey] = increaseOpacityTween;
            }
        }
        else
        {
            if (increaseOpacityTween != null && increaseOpacityTween.IsActive())
            {
                // Completing the fade-in snaps opacity to 1, so the following fade-out always
                // starts from full and lasts the whole second.
                increaseOpacityTween.Kill(true);
                increaseOpacityTweens.Remove(materialKey);
            }

            if (reduceOpacityTween == null || !reduceOpacityTween.IsActive())
            {
                // Nothing starts when the material is already at 0 or near it. In that case no
                // OnComplete runs, and the sound stays marked as played.
                if (material.GetFloat(opacityVariableName) > 0.01f)
                {
                    reduceOpacityTween = material
                        .DOFloat(0, opacityVariableName, 1).SetUpdate(true)
                        .OnComplete(() =>
                        {
                            RemoveSoundFromList(soundToPlayOnStart);

                            if (reduceOpacityTweens.ContainsKey(materialKey))
                            {
                                reduceOpacityTweens.Remove(materialKey);
                            }
                        });

                    reduceOpacityTweens[materialKey] = reduceOpacityTween;
                }
            }
        }
    }

    void PlaySoundIfNeeded(DeAudioClipDataVariant soundToPlay)
    {
        if (soundToPlay == null)
            return;

        // The set stops the same sound from restarting while its effect is still visible.
        if (playedSounds.Contains(soundToPlay))
            return;

        playedSounds.Add(soundToPlay);
        SoundsManager.PlaySound(soundToPlay);
    }

    void RemoveSoundFromList(DeAudioClipDataVariant soundToRemove)
    {
        if (soundToRemove == null)
            return;

        playedSounds.Remove(soundToRemove);
    }

    void ForceClearSpecialEffects()
    {
        // A Unity null check on each material, so an unassigned material slot is skipped.
        void ForceClearMaterial(Material mat)
        {
            if (mat != null)
            {
                mat.SetFloat("_OverallOpacity", 0);
            }
        }

        ForceClearMaterial(theWorldMaterial);
        ForceClearMaterial(reverseWorldMaterial);
        ForceClearMaterial(mysticPresenceMaterial);
        ForceClearMaterial(completeHypnosisMaterial);
    }


    void OnDestroy()
    {
        // The tweens are killed without completing them, so no OnComplete callbacks run during
        // teardown.
        foreach (var tween in reduceOpacityTweens.Values)
        {
            if (tween == null)
                continue;
            tween.Kill();
        }

        foreach (var tween in increaseOpacityTweens.Values)
        {
            if (tween == null)
                continue;
            tween.Kill();
        }

        reduceOpacityTweens.Clear();
        increaseOpacityTweens.Clear();

        // Opacity is reset afterwards because the materials are shared assets. A value left at 1
        // would stay on the material.
        ForceClearSpecialEffects();
    }
}
