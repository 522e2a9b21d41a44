// Stand-in for DOTween's UI module shortcuts (DG.Tweening): a plain stand-in, not the vendor's code.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Make<float, FloatOptions>(() => target.alpha, x => target.alpha = x, endValue, duration, target);
        }

        // Alpha only: the colour's other channels are left as they are.
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Make<Color, ColorOptions>(() => target.color, x =>
            {
                Color c = target.color;
                c.a = x.a;
                target.color = c;
            }, new Color(0f, 0f, 0f, endValue), duration, target);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Make<Color, ColorOptions>(() => target.color, x => target.color = x, endValue, duration, target);
        }

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.Make<float, FloatOptions>(() => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration, target);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Make<Vector2, VectorOptions>(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, target);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Make<float, FloatOptions>(() => target.anchoredPosition.x,
                x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, target);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.Make<float, FloatOptions>(() => target.anchoredPosition.y,
                y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration, target);
        }

        /// <summary>
        /// snapping and randomnessMode are ignored and the path is fixed; DOTween picks random
        /// shake directions and, with snapping, rounds positions to whole numbers.
        /// </summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full)
        {
            return ShortcutExtensions.Offset(() => target.anchoredPosition, x => target.anchoredPosition = x, duration, target,
                p => (Vector2)ShortcutExtensions.Shake(p, strength, vibrato, randomness, fadeOut));
        }
    }
}
