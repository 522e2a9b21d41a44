/*
 * Animates one notification card. DisplayNotification hides the card and fills its texts, then
 * plays three steps one after another: a pop-in slide, a typewriter reveal of title and text, and
 * a short white flash. HideNotification fades the card out and destroys its parent object, which
 * is the object the notifications manager spawns and positions.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DisplayScripts
{
    public class NotificationInstance : MonoBehaviour
    {
        /// <summary>
        /// The offset the card starts from before sliding to its place; zero means no slide.
        /// </summary>
        public Vector2 moveAwayDisplacement = new Vector2(0, 0);
        [SerializeField] private TextMeshProUGUI notificationTitle;
        [SerializeField] private TextMeshProUGUI notificationText;
        [SerializeField] private Image whiteForeground;
        private CanvasGroup canvasGroup;
        
        private void Start()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        
        public void DisplayNotification(string title, string text)
        {
            // DisplayNotification can run right after Instantiate, before Start has cached the
            // CanvasGroup.
            if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
            // Kept invisible until the pop-in tween has started.
            canvasGroup.alpha = 0;
            notificationTitle.text = title;
            notificationText.text = text;
            
            var sequence = DOTween.Sequence();
            sequence.Append(GetPopInTween());
            sequence.Append(GetTextAnimateSequence());
            sequence.Append(GetWhiteBlinkSequence());
            sequence.Play();
        }

        public void HideNotification()
        {
            canvasGroup.DOFade(0, 0.35f).SetEase(Ease.Linear);
            // The delay matches the 0.35 s fade, so the object is destroyed once it is fully
            // transparent.
            Destroy(transform.parent.gameObject, 0.35f);
        }

        private Tween GetPopInTween()
        {
            var moveAwayDisplacementVector3 = new Vector3(moveAwayDisplacement.x, moveAwayDisplacement.y, 0);

            // From makes the card start displaced and move back by the offset. The blendable move
            // can run alongside the manager's anchored-position tween on the parent. OutBack is
            // given an overshoot of 0.5.
            return transform.DOBlendableLocalMoveBy(moveAwayDisplacementVector3, 0.25f)
                .SetEase(Ease.OutBack, 0.5f)
                .From()
                .OnStart(() =>
                    {
                        //shitfix to correct the weirdness with the Vertical Layout Group?
                        DOVirtual.DelayedCall(0.01f,
                            () =>
                            {
                                canvasGroup.alpha = 1;
                            });
                    });
        }

        private Sequence GetWhiteBlinkSequence()
        {
            var sequence = DOTween.Sequence();
            // Sets the white overlay to 40% alpha, then fades it to zero over 0.15 s. The false
            // argument makes the delay follow scaled time.
            sequence.Append(DOVirtual.DelayedCall(0.01f,
                () =>
                {
                    whiteForeground.color = new Color(1, 1, 1, 0.4f);
                }, false));
            var fadeTween = whiteForeground.DOFade(0, 0.15f).SetEase(Ease.Linear);
            sequence.Append(fadeTween);

            return sequence;
        }

        private Sequence GetTextAnimateSequence()
        {
            // Characters are hidden before the tweens are built, so the reveal starts from zero.
            notificationText.maxVisibleCharacters = 0;
            notificationTitle.maxVisibleCharacters = 0;

            float charactersPerSecond = 200f;

            // At 200 characters per second, a 50-character text takes 0.25 s; an empty text gets a
            // zero-length tween.
            float duration1 = notificationText.text.Length / charactersPerSecond;
            float duration2 = notificationTitle.text.Length / charactersPerSecond;

            var sequence = DOTween.Sequence();
            var notificationTextTween = DOTween.To(() => notificationText.maxVisibleCharacters,
                x => notificationText.maxVisibleCharacters = x, notificationText.text.Length, duration1).SetEase(Ease.Linear);

            var notificationTitleTween = DOTween.To(() => notificationTitle.maxVisibleCharacters,
                x => notificationTitle.maxVisibleCharacters = x, notificationTitle.text.Length, duration2).SetEase(Ease.Linear);

            // Both tweens are inserted at time 0, so title and text reveal together and the
            // sequence lasts as long as the longer one.
            sequence.Insert(0, notificationTextTween);
            sequence.Insert(0, notificationTitleTween);
            
            return sequence;
        }
    }
}
