// Stand-in for DOTween's DOTweenTMPAnimator (DG.Tweening): a plain stand-in, not the vendor's code.
// Per-character colours and scales are held here (nothing is drawn); their tweens run and complete on time.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenTMPAnimator
    {
        private readonly TMP_Text target;
        private readonly Color[] colors;
        private readonly Vector3[] scales;

        public DOTweenTMPAnimator(TMP_Text target)
        {
            this.target = target;
            textInfo = target.textInfo;
            colors = new Color[textInfo.characterCount];
            scales = new Vector3[textInfo.characterCount];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = target.color;
                scales[i] = Vector3.one;
            }
        }

        public TMP_TextInfo textInfo { get; private set; }

        public TweenerCore<Vector3, Vector3, VectorOptions> DOScaleChar(int charIndex, float endValue, float duration)
        {
            return DOTween.Make<Vector3, VectorOptions>(() => scales[charIndex], x => scales[charIndex] = x,
                new Vector3(endValue, endValue, endValue), duration, target);
        }

        public TweenerCore<Color, Color, ColorOptions> DOFadeChar(int charIndex, float endValue, float duration)
        {
            return DOTween.Make<Color, ColorOptions>(() => colors[charIndex], x => colors[charIndex].a = x.a,
                new Color(0f, 0f, 0f, endValue), duration, target);
        }
    }
}
