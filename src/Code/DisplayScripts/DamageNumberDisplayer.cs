/*
 * Shows one floating number or text on a TextMeshPro label, colours it, animates it with DOTween
 * and then destroys the parent object, so each instance is used only once. Damage numbers pop in
 * and chain into HideDamageNumber, heal numbers fade in and chain into HideHealNumber, and
 * arbitrary text rises and fades on its own.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace DisplayScripts {
    public class DamageNumberDisplayer : MonoBehaviour
    {
        public TextMeshProUGUI damageTextNumber;
        public Color healNumberColor;
        public Color poisonNumberColor;
        public Color resistedNumberColor;
        public Color criticalNumberColor;
        public void DisplayDamageNumber(DamageContext damageContext)
        {
            damageTextNumber.text = damageContext.damageValue.ToString();
            damageTextNumber.gameObject.SetActive(true);
            damageTextNumber.color = GetDamageColor(damageContext);
            PopIn();
        }
    
        public void DisplayArbitraryText(string text, Color? color = null)
        {
            damageTextNumber.text = text;
            damageTextNumber.gameObject.SetActive(true);
            damageTextNumber.color = color ?? Color.white;
            SlowPopIn();
        }
    
        /// <summary>
        /// Poison-token damage is checked first. For an attack, the dealt value is compared with
        /// the attack's base damage: base 10 dealt 7 gives the resisted colour, dealt 15 gives the
        /// critical colour. Dealt exactly 10, or any other source, gives white.
        /// </summary>
        Color GetDamageColor(DamageContext damageContext)
        {
            if (damageContext.damageSource is TokenInstance { TokenEffect: PoisonTokenEffect }) {
                return poisonNumberColor;
            }
            if (damageContext.damageSource is AttackInstance atkInstance) {
                if (damageContext.damageValue < atkInstance.AttackDamage) {
                    return resistedNumberColor;
                }
                if (damageContext.damageValue > atkInstance.AttackDamage) {
                    return criticalNumberColor;
                }
            }
            return Color.white;
        }
    
        public void HideDamageNumber()
        {
            var sequence = DOTween.Sequence();
            // Captured before the tweens so the upward drift is undone on completion, just before
            // the container is destroyed.
            Vector3 initialLocalPos = transform.localPosition;
            sequence.Append(damageTextNumber.DOFade(0, 0.25f).SetEase(Ease.InBack));
            // Inserting at time 0 runs the 10-unit rise together with the 0.25 s fade instead of
            // after it.
            sequence.Insert(0, transform.DOBlendableLocalMoveBy(Vector3.up * 10, 0.25f).SetEase(Ease.InBack));
            sequence.OnComplete(() =>
            {
                transform.localPosition = initialLocalPos;
                Destroy(transform.parent.gameObject);
            });
            sequence.Play();
        }
    
        private void PopIn()
        {
            Vector3 initalScale = transform.localScale;
            // Starts at twice the size and shrinks back over 0.25 s with overshoot, then hides
            // itself.
            transform.localScale = initalScale * 2;
            transform.DOScale(initalScale, 0.25f).SetEase(Ease.OutBack).OnComplete(HideDamageNumber);
        }
    
        private void SlowPopIn()
        {
            Vector3 initialScale = transform.localScale;
            // Starts at two thirds of the current scale, e.g. 1 becomes about 0.67, and grows back
            // in 0.25 s while rising 40 units over 1.3 s.
            transform.localScale = initialScale / 1.5f;
            transform.DOScale(initialScale, 0.25f).SetEase(Ease.OutSine);
            transform.DOBlendableLocalMoveBy(Vector3.up * 40, 1.3f).SetEase(Ease.OutSine);
            // From() fades the text in from transparent. Once it is visible, it waits 0.25 s,
            // fades out over 1 s while shrinking to 90% scale, then destroys the container.
            damageTextNumber.DOFade(0, 0.35f).From().SetEase(Ease.OutSine).OnComplete(() =>
            {
                damageTextNumber.DOFade(0, 1).SetEase(Ease.OutQuart).SetDelay(0.25f).OnComplete(() =>
                {
                    Destroy(transform.parent.gameObject);
                });
                transform.DOScale(initialScale * .9f, 1).SetEase(Ease.InSine);
            });
        }
        
        public void DisplayHealNumber(int heal)
        {
            damageTextNumber.text = heal.ToString();
            damageTextNumber.gameObject.SetActive(true);
            damageTextNumber.color = healNumberColor;
            FadeIn();
        }
    
        private void FadeIn()
        {
            // A 0.05 s fade-in with no scale change, after which the heal number rises 60 units
            // and fades over 0.35 s.
            damageTextNumber.DOFade(0, 0.05f).From().SetEase(Ease.OutBack).OnComplete(HideHealNumber);
        }
    
        public void HideHealNumber()
        {
            var sequence = DOTween.Sequence();
            Vector3 initialLocalPos = transform.localPosition;
            var duration = 0.35f;
            sequence.Append(damageTextNumber.DOFade(0, duration).SetEase(Ease.InBack));
            sequence.Insert(0, transform.DOBlendableLocalMoveBy(Vector3.up * 60, duration).SetEase(Ease.OutSine));
            sequence.OnComplete(() =>
            {
                transform.localPosition = initialLocalPos;
                Destroy(transform.parent.gameObject);
            });
            sequence.Play();
        }
    }
}
