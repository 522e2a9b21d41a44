/*
 * Draws visual effects on a card by spawning overlay or particle objects as children of this
 * transform, each with its own copy of a configured material. Lasting overlays and particles are
 * stored in dictionaries keyed by enum, so each key is applied at most once and can be removed
 * later. Stat-change, talent and evolution overlays are not stored; they are animated with DOTween
 * and either destroyed on a timer or left in place. When the card displayer is a creature
 * displayer, mutation overlays are also given the creature's illustration and whether it is a
 * full-art card.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using System.Threading.Tasks;

namespace DisplayScripts
{
    public class CardShaderManager : MonoBehaviour
    {
        /// <summary>
        /// Read only in ApplyMutationMaterial, and only when it is a CreatureCardDisplayer.
        /// </summary>
        [SerializeField] AbstractCardDisplayer cardDisplayer;
        [SerializeField] GameObject overlayPrefab;
        [SerializeField] Material healthMutationMaterial;
        [SerializeField] Material speedMutationMaterial;
        [SerializeField] Material healthSpeedMutationMaterial;
        [SerializeField] Material talentMutationMaterial;
        [SerializeField] Material moveMutationMaterial;
        [SerializeField] Material talentMoveMutationMaterial;
        [SerializeField] Material attackPlusMaterial;
        [SerializeField] Material attackMinusMaterial;
        [SerializeField] Material speedPlusMaterial;
        [SerializeField] Material speedMinusMaterial;
        [SerializeField] Material defensePlusMaterial;
        [SerializeField] Material defenseMinusMaterial;
        [SerializeField] Material fullscreenCardMaterial;
        [SerializeField] Material talentActivationMaterial;
        [SerializeField] Material evolutionMaterial;
        [SerializeField] VfxDataScriptableObject evolutionVfx;

        [SerializeField] GameObject sleepParticles;

        /// <summary>
        /// AttackMutation and TalentAttackMutation are drawn with moveMutationMaterial and
        /// talentMoveMutationMaterial.
        /// </summary>
        public enum ShaderEffect
        {
            HealthMutation,
            SpeedMutation,
            HealthSpeedMutation,
            TalentMutation,
            AttackMutation,
            TalentAttackMutation,
            FullscreenCard,
        }

        public enum StatEffect 
        {
            Attack,
            Speed,
            Defense
        }

        public enum ConstantParticles
        {
            Sleep
        }

        /// <summary>
        /// A key being present means the effect is shown. ApplyShaderEffect adds entries and
        /// RemoveShaderEffect destroys and removes them.
        /// </summary>
        private Dictionary<ShaderEffect, GameObject> spawnedEffects = new Dictionary<ShaderEffect, GameObject>();
        /// <summary>
        /// Entries are removed as soon as a fade-out starts, before the object is destroyed.
        /// </summary>
        private Dictionary<ConstantParticles, GameObject> spawnedParticles = new Dictionary<ConstantParticles, GameObject>();

        /// <summary>
        /// Calling this again with an effect that is already shown does nothing, so the card never
        /// gets stacked duplicate overlays.
        /// </summary>
        public void ApplyShaderEffect(ShaderEffect effect)
        {
            if (spawnedEffects.ContainsKey(effect))
            {
                // Effect is already applied
                return;
            }

            GameObject overlayObject = SpawnNewOverlay();
            Image overlay = overlayObject.GetComponent<Image>();

            switch (effect)
            {
                case ShaderEffect.HealthMutation:
                    ApplyMutationMaterial(overlay, healthMutationMaterial);
                    break;
                case ShaderEffect.SpeedMutation:
                    ApplyMutationMaterial(overlay, speedMutationMaterial);
                    break;
                case ShaderEffect.HealthSpeedMutation:
                    ApplyMutationMaterial(overlay, healthSpeedMutationMaterial);
                    break;
                case ShaderEffect.TalentMutation:
                    ApplyMutationMaterial(overlay, talentMutationMaterial);
                    break;
                case ShaderEffect.AttackMutation:
                    ApplyMutationMaterial(overlay, moveMutationMaterial);
                    break;
                case ShaderEffect.TalentAttackMutation:
                    ApplyMutationMaterial(overlay, talentMoveMutationMaterial);
                    break;
                case ShaderEffect.FullscreenCard:
                    overlay.material = GetClonedMaterial(fullscreenCardMaterial);
                    break;
            }

            // The key is recorded only after the material is set, so the early return above
            // catches every later call for the same effect.
            spawnedEffects.Add(effect, overlayObject);
        }

        /// <summary>
        /// Clones the material, then fills in creature-specific shader inputs when the displayer is
        /// a creature displayer; other displayers get the plain clone.
        /// </summary>
        private void ApplyMutationMaterial(Image overlay, Material material)
        {
            overlay.material = GetClonedMaterial(material);
            
            if(cardDisplayer is CreatureCardDisplayer creatureDisplayer)
            {
                Sprite sprite = creatureDisplayer.DisplayedCreature.CreatureIllustration?.illustration;
                if (sprite != null)
                {
                    // Only set when the creature has an illustration sprite, so a missing
                    // illustration leaves the material's own texture in place.
                    overlay.material.SetTexture("_creatureSprite", sprite?.texture);
                }

                // The HasProperty check lets mutation materials whose shader has no full-art input
                // skip this step.
                if (overlay.material.HasProperty("_isFullArt"))
                {
                    // A Fullscreen card type sends 1 to the shader; every other card type sends 0.
                    bool isFullArt = creatureDisplayer.DisplayedCreature.CreatureData.CardType == CreatureScriptableObject.CreatureCardType.Fullscreen;
                    overlay.material.SetFloat("_isFullArt", isFullArt ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// The local position, rotation and scale are reset so the overlay lines up with the card
        /// whatever transform the prefab was saved with. It is activated in case the prefab is
        /// stored inactive.
        /// </summary>
        private GameObject SpawnNewOverlay()
        {
            GameObject overlayObject = Instantiate(overlayPrefab, transform);
            overlayObject.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            overlayObject.transform.localScale = Vector3.one;
            overlayObject.SetActive(true);
            
            return overlayObject;
        }

        /// <summary>
        /// Removing an effect that is not shown does nothing.
        /// </summary>
        public void RemoveShaderEffect(ShaderEffect effect)
        {
            if (!spawnedEffects.ContainsKey(effect))
            {
                // Effect is not applied
                return;
            }

            Destroy(spawnedEffects[effect]);
            spawnedEffects.Remove(effect);
        }

        /// <summary>
        /// This is async void, so callers cannot await it and it runs fire-and-forget. The timeline
        /// is: _opacity fades from 0 to 0.6 in 0.1 s, holds for 250 ms, fades to 0 in 0.45 s, and
        /// the overlay is then destroyed, about 0.8 s in all.
        /// </summary>
        public async void ShowStatChangeEffect(StatEffect stateThatChanged, bool increase)
        {
            Material material = null;
            switch (stateThatChanged)
            {
                case StatEffect.Attack:
                    material = increase ? attackPlusMaterial : attackMinusMaterial;
                    break;
                case StatEffect.Speed:
                    material = increase ? speedPlusMaterial : speedMinusMaterial;
                    break;
                case StatEffect.Defense:
                    material = increase ? defensePlusMaterial : defenseMinusMaterial;
                    break;
            }

            GameObject effectObject = SpawnNewOverlay();
            Image image = effectObject.GetComponent<Image>();
            image.material = GetClonedMaterial(material);
            // The int overload of Random.Range excludes its maximum, so each overlay gets a whole
            // number from 0 to 9.
            image.material.SetFloat("_timeOffset", Random.Range(0, 10));

            await DOTween.To(() => image.material.GetFloat("_opacity"), x => image.material.SetFloat("_opacity", x), 0.6f, 0.1f).From(0f).AsyncWaitForCompletion();

            await UniTask.Delay(250);
            await DOTween.To(() => image.material.GetFloat("_opacity"), x => image.material.SetFloat("_opacity", x), 0f, 0.45f).AsyncWaitForCompletion();

            Destroy(effectObject);
        }

        /// <summary>
        /// Only Sleep is handled, so any other value spawns nothing and records nothing.
        /// </summary>
        public void ApplyConstantParticleEffect(ConstantParticles effect)
        {
            if (spawnedParticles.ContainsKey(effect))
            {
                // Effect is already applied
                return;
            }

            switch(effect)
            {
                case ConstantParticles.Sleep:
                    GameObject particles = SpawnNewParticles(sleepParticles);
                    RectTransform rectT = particles.GetComponent<RectTransform>();

                    // This must come after SpawnNewParticles because it replaces the zero position
                    // that method set.
                    rectT.anchoredPosition = new Vector2(60, 100);

                    spawnedParticles.Add(effect, particles);
                    break;
            }
        }

        /// <summary>
        /// The entry is removed right away, so applying the same effect during the fade spawns a
        /// new object while the old one finishes. The 500 ms delay is longer than the 0.35 s fade,
        /// so the fade completes before Destroy.
        /// </summary>
        public async void RemoveConstantParticleEffect(ConstantParticles effect)
        {
            if (!spawnedParticles.ContainsKey(effect))
            {
                // Effect is not applied
                return;
            }

            GameObject effectObject = spawnedParticles[effect];
            effectObject.GetComponent<CanvasGroup>().DOFade(0, 0.35f);
            spawnedParticles.Remove(effect);
            await UniTask.Delay(500);
            Destroy(effectObject);
        }

        /// <summary>
        /// Awaiting this waits for _Progress to animate from 0 to 1 over 1 s. The overlay is not
        /// tracked and is not destroyed here.
        /// </summary>
        public async Task PlayTalentActivationEffect()
        {
            GameObject effectObject = SpawnNewOverlay();
            Image image = effectObject.GetComponent<Image>();
            image.material = GetClonedMaterial(talentActivationMaterial);
            await image.material.DOFloat(1, "_Progress", 1f).From(0).AsyncWaitForCompletion();
        }

        /// <summary>
        /// The returned task finishes once the first half is done, or at once if skipFirstHalf is
        /// true. The second half, 0.5 to 1 in 1 s, keeps running after the task has finished.
        /// </summary>
        public async Task PlayEvolutionEffect(bool skipFirstHalf)
        {
            GameObject effectObject = SpawnNewOverlay();
            Image image = effectObject.GetComponent<Image>();
            image.material = GetClonedMaterial(evolutionMaterial);
            // Turning off maskable keeps a parent UI Mask from clipping this overlay.
            image.maskable = false;
            VfxFactory.SpawnVfx(evolutionVfx, transform, new VfxVariables());

            if (!skipFirstHalf)
            {
                // SetUpdate(true) runs the tween independently of Time.timeScale, so it still
                // plays while the game is slowed or paused.
                await image.material.DOFloat(0.5f, "_EffectProgress", 1f).From(0).SetUpdate(true).AsyncWaitForCompletion();
            }

            image.material.DOFloat(1f, "_EffectProgress", 1f).From(0.5f).SetUpdate(true);
            
            // The 2 s delay is longer than the 1 s second-half tween, so the overlay is destroyed
            // after the animation ends.
            Destroy(effectObject, 2);
        }

        /// <summary>
        /// Resets the transform and activates the object, as SpawnNewOverlay does, but works with
        /// any particle prefab it is given.
        /// </summary>
        private GameObject SpawnNewParticles(GameObject particlesPrefab)
        {
            GameObject particlesObject = Instantiate(particlesPrefab, transform);
            particlesObject.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            particlesObject.transform.localScale = Vector3.one;
            particlesObject.SetActive(true);
            
            return particlesObject;
        }

        /// <summary>
        /// Copying the material lets SetFloat and SetTexture on one overlay change only that
        /// overlay, leaving the shared asset and other cards untouched.
        /// </summary>
        private Material GetClonedMaterial(Material originalMaterial)
        {
            return new Material(originalMaterial);
        }
    }
}
