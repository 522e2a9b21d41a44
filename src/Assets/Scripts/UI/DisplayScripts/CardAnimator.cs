/*
 * Animates one card with DOTween: it zooms and lifts on hover, tilts while held, and plays
 * awaitable combat animations such as attack moves, flinches, death falls and shakes. Selection
 * events from the ButtonSelectedHandler on the same object reach OnCardSelected and
 * OnCardUnselected, which start the zoom and vertical tweens. Each new tween kills its opposite
 * first so the two never pull against each other. While zoomed, the card canvas overrides sorting,
 * and its order is recomputed from the current scale on every frame and tween update; dezooming
 * restores it. Tweens are kept in fields or in playingTweens so OnDestroy can kill them, and Start
 * caches the initial sorting order and canvas RectTransform that the rotation and sorting code
 * reads.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Threading.Tasks;
using UnityEngine.UI;
using System;
using Cysharp.Threading.Tasks;

namespace DisplayScripts
{
    /// <summary>
    /// The component is required because Start subscribes to its onCardSelected and
    /// onCardUnselected events.
    /// </summary>
    [RequireComponent(typeof(ButtonSelectedHandler))]
    public class CardAnimator : MonoBehaviour
    {
        [SerializeField]
        private GameObject cardHolder;
        [SerializeField]
        private Canvas cardCanvas;

        /// <summary>
        /// The value -1 keeps the canvas's own sorting layer; any other value is written to
        /// sortingLayerID when sorting override starts.
        /// </summary>
        public int overrideSortingLayer = -1;

        private ButtonSelectedHandler cardSelectedHandler;

        private Tween zoomTween;
        private Tween dezoomTween;
        /// <summary>
        /// Dezoom runs at 75% of this duration, so the default gives a 0.25 s zoom and a 0.1875 s
        /// dezoom.
        /// </summary>
        private float zoomDuration = .25f;
        private int initialSortingOrder;

        public float ZoomDuration { get => zoomDuration; set => zoomDuration = value; }
        public Canvas CardCanvas => cardCanvas;

        /// <summary>
        /// This is the local Y that MoveCardUp tweens to; blockedCameraMoveUpValue replaces it when
        /// DynamicCamera.ShouldBlockCameraMovement returns true.
        /// </summary>
        public float moveUpValue = 85f;
        public float blockedCameraMoveUpValue = 220f;

        public float zoomScaleValue = 1.3f;

        private Tween moveCardUp;
        private Tween moveCardDown;

        private Sequence flinchSequence;

        public bool disableZoom = false;

        /// <summary>
        /// This defaults to true, so MoveCardUp and MoveCardDown do nothing unless it is cleared.
        /// </summary>
        public bool disableVerticalMovement = true;


        /// <summary>
        /// MoveTowardsTarget sets these three fields and ReturnToInitialPosition reads them, so a
        /// return is only meaningful after a move toward a target.
        /// </summary>
        private Vector3 initialPosition;
        private float moveGoInDuration;
        private float moveReturnDuration;

        private bool isThisCardSelected;

        /// <summary>
        /// This is sampled in FixedUpdate after the rotation update, so the difference taken in
        /// UpdateCardDragRotation is the movement over one fixed step.
        /// </summary>
        private Vector3 lastCardPosition;

        /// <summary>
        /// Entries are keyed by animation name, added and removed by AwaitTweenIfNotPlayingAlready;
        /// OnCardSelected looks up "PopInCard" here to wait for a pop-in to finish.
        /// </summary>
        private Dictionary<string, Tween> playingTweens = new Dictionary<string, Tween>();

        private void Start()
        {
            initialSortingOrder = cardCanvas.sortingOrder;

            cardSelectedHandler = GetComponent<ButtonSelectedHandler>();

            cardSelectedHandler.onCardSelected += OnCardSelected;
            cardSelectedHandler.onCardUnselected += OnCardUnselected;

            // Whenever any card starts being held, this lowers and dezooms this card, but only
            // when the input is not a mouse.
            DragDropManager.Instance.OnStartHolding += (RectTransform t) => ApplyMoveDownFix();

            cardCanvasRectTransform = cardCanvas.GetComponent<RectTransform>(); ;
        }

        private void Update()
        {
            OverrideSortingLayerUpdate();
        }

        private void FixedUpdate()
        {
            UpdateCardDragRotation();
            UpdateLastCardPosition();
        }

        private Tween cardRotationTween;
        private RectTransform cardCanvasRectTransform;

        /// <summary>
        /// Makes the card canvas tilt depending on the movement direction
        /// </summary>
        private void UpdateCardDragRotation()
        {
            // The duration is ten fixed steps, for example 0.2 s at a 0.02 s step. A new rotate
            // tween starts on every fixed step while the card is held.
            float rotationDuration = Time.fixedDeltaTime * 10f;

            if (DragDropManager.Instance.CurrentHeldCardAnimator == this)
            {
                Vector3 currentCardMovement = cardHolder.transform.position - lastCardPosition;

                // While hovered, the direction from the frame-to-frame movement is replaced by a
                // unit vector from the cursor toward the card in screen space.
                if (isThisCardSelected)
                {
                    // Override current card movement by mouse position

                    Vector3 mousePosition = InputManager.Instance.MousePosition;

                    Vector3 toCursor = (Vector3)Camera.main.WorldToScreenPoint(cardHolder.transform.position) - mousePosition;

                    // Screen Y grows upward. Flipping it gives the tilt around X the sign that
                    // world movement produces.
                    toCursor.y *= -1f; // Need to invert y

                    toCursor.Normalize();

                    currentCardMovement = toCursor;

                }

                float zMovementDirection = currentCardMovement.y;
                float xMovementDirection = currentCardMovement.x;

                // Components smaller than 0.1 are zeroed so tiny drift gives no tilt.
                float zMovementThreshold = .1f;
                if (Mathf.Abs(zMovementDirection) < zMovementThreshold) { zMovementDirection = 0f; }
                if (Mathf.Abs(xMovementDirection) < zMovementThreshold) { xMovementDirection = 0f; }

                float maxAngleX = 40f;

                // For example, a movement of 2 in y times 15 gives 30°, and 3 gives 45°, which the
                // clamp cuts to 40°. When hovered, the unit vector caps each component at 1, so
                // the tilt stays within 8°.
                float rotationAmplifier = 15f;

                if (isThisCardSelected)
                {
                    rotationAmplifier = 8f;
                }

                float zAngle = zMovementDirection == 0 ? 0 : (zMovementDirection * rotationAmplifier);

                float xAngle = xMovementDirection == 0 ? 0 : (xMovementDirection * rotationAmplifier);


                zAngle = Mathf.Clamp(zAngle, -maxAngleX, maxAngleX);
                xAngle = Mathf.Clamp(xAngle, -maxAngleX, maxAngleX);

                // Vertical movement becomes rotation around the local X axis and horizontal
                // movement becomes rotation around the Y axis, eased in fixed update.
                cardRotationTween = cardCanvasRectTransform.DOLocalRotate(new Vector3(zAngle, xAngle, 0f), rotationDuration).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Fixed);
            }
            else
            {
                // The tween back to flat only starts when the card is tilted, so cards at rest do
                // not start a tween every step.
                if (cardCanvasRectTransform.localRotation != Quaternion.identity)
                {
                    cardRotationTween = cardCanvasRectTransform.DOLocalRotate(Vector3.zero, rotationDuration).SetEase(Ease.InOutQuad).SetUpdate(UpdateType.Fixed);
                }
            }
        }

        private void UpdateLastCardPosition()
        {
            lastCardPosition = cardHolder.transform.position;
        }

        private float GetMoveUpValue()
        {
            if (DynamicCamera.ShouldBlockCameraMovement())
            {
                return blockedCameraMoveUpValue;
            }
            else
            {
                return moveUpValue;
            }
        }


        private bool IsCardShownInRightClickMenu()
        {
            // This is true only when the right-click panel exists, is open and shows this card's
            // creature; selection is ignored then.
            return RightClickPanel.Instance != null ? (RightClickPanel.Instance.IsMenuOpen && RightClickPanel.Instance.DisplayedCreature.CardAnimator == this) : false;
        }

        private async void OnCardSelected()
        {
            // The flag blocks a second zoom when a card is already selected. It is set before
            // awaiting so an unselect during the wait can clear it.
            if (isThisCardSelected)
            {
                return;
            }
            if (IsCardShownInRightClickMenu())
            {
                return;
            }

            isThisCardSelected = true;

            if (playingTweens.ContainsKey("PopInCard"))
            {
                await playingTweens["PopInCard"].AsyncWaitForCompletion();

                // The flag is checked again after the pop-in wait, because an unselect may have
                // arrived meanwhile and the card must then stay unzoomed.
                if (isThisCardSelected == false)
                {
                    return;
                }
            }

            Zoom();
            MoveCardUp();


            SoundsManager.PlaySound(SoundsManager.SoundsHolder.cardMouseOver);
        }

        private void OnCardUnselected()
        {
            if (isThisCardSelected == false)
            {
                return;
            }
            isThisCardSelected = false;

            // A card that is currently held keeps its zoom when unselected and only moves back
            // down.
            if (DragDropManager.Instance.CurrentHeldCardAnimator != this)
            {
                Dezoom();
            }
            MoveCardDown();
        }

        /// <summary>
        /// Only the first call for a name registers and awaits; a second call with the same name
        /// returns at once while its tween still plays. The entry is removed when the awaited tween
        /// completes.
        /// </summary>
        private async UniTask AwaitTweenIfNotPlayingAlready(string tweenName, Tween tween)
        {
            if (playingTweens.ContainsKey(tweenName)) { return; }
            playingTweens.Add(tweenName, tween);

            await tween.AsyncWaitForCompletion();

            playingTweens.Remove(tweenName);
        }

        public void Zoom()
        {
            if (disableZoom) { return; }

            // Killing without completing leaves the scale where it is, so the new zoom starts from
            // the current size.
            dezoomTween?.Kill(false);
            zoomTween?.Kill(false);

            if (cardHolder != null && cardHolder.transform != null)
            {
                // OnUpdate recomputes the sorting order from scale on each tick, so the card
                // climbs above its neighbours as it grows.
                zoomTween = cardHolder.transform.DOScale(zoomScaleValue, ZoomDuration).SetEase(Ease.OutBack).OnUpdate(OverrideSortingLayerUpdate);
            }

            StartOverridingSortingLayer();
        }

        public void Dezoom()
        {
            zoomTween?.Kill(false);

            if (cardHolder != null && cardHolder.transform != null)
            {
                // OnComplete turns the sorting override off and restores the initial order once
                // the scale is back at 1.
                dezoomTween = cardHolder.transform.DOScale(1f, ZoomDuration * .75f).OnUpdate(OverrideSortingLayerUpdate).OnComplete(ResetSortingLayer);
            }
        }

        public void ForceInstantDezoom()
        {
            zoomTween?.Kill(false);
            dezoomTween?.Kill(false);
            if (cardHolder != null && cardHolder.transform != null)
            {
                cardHolder.transform.localScale = Vector3.one;
                ResetSortingLayer();
            }
        }

        private void OverrideSortingLayerUpdate()
        {
            if (cardCanvas.overrideSorting)
            {
                // The order comes from the scale vector's length times 100. A scale of (1,1,1) has
                // length ≈1.732 and gives 173, and a scale of 1.3 gives 225, so larger cards draw
                // above smaller ones. This replaces the initialSortingOrder + 1 set on start.
                cardCanvas.sortingOrder = (int)(cardHolder.transform.localScale.magnitude * 100);
            }
        }

        private void StartOverridingSortingLayer()
        {
            cardCanvas.overrideSorting = true;
            // This first order, one above the initial one, applies until the next scale-based
            // update overwrites it.
            cardCanvas.sortingOrder = initialSortingOrder + 1;

            if (overrideSortingLayer != -1)
            {
                cardCanvas.sortingLayerID = overrideSortingLayer;
            }
        }
        private void ResetSortingLayer()
        {
            cardCanvas.overrideSorting = false;
            cardCanvas.sortingOrder = initialSortingOrder;
        }

        private void MoveCardUp()
        {
            if (disableVerticalMovement) { return; }

            moveCardDown?.Kill(false);
            // DOLocalMoveY targets an absolute local Y rather than an offset, with an OutBack
            // overshoot of 1.
            moveCardUp = cardHolder.transform.DOLocalMoveY(GetMoveUpValue(), .3f).SetEase(Ease.OutBack, 1f);
        }
        public void MoveCardDown()
        {
            if (disableVerticalMovement) { return; }

            moveCardUp?.Kill(false);
            // The card returns to local Y 0, the rest height that MoveCardUp is measured from.
            moveCardDown = cardHolder.transform.DOLocalMoveY(0f, .3f);
        }

        public async Task PopInCard(float scaleValue = .85f)
        {
            // When a zoom is running, it is killed where it stands and the pop grows from that
            // scale. Otherwise the card first snaps to scaleValue (0.85 by default) and then grows
            // to 1 over 0.35 s.
            if (zoomTween != null)
            {
                zoomTween.Kill(false);
            }
            else
            {
                cardHolder.transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);
            }

            Tween tween = cardHolder.transform.DOScale(1f, .35f).SetEase(Ease.OutBack);
            await AwaitTweenIfNotPlayingAlready("PopInCard", tween);
        }

        public async Task PopOutCard(Ease ease = Ease.InBack)
        {
            // The card shrinks to zero, and its scale is not restored afterwards.
            Tween tween = cardHolder.transform.DOScale(0f, .35f).SetEase(ease);
            await AwaitTweenIfNotPlayingAlready("PopOutCard", tween);
        }

        public async Task MoveTowardsTarget(Transform target)
        {
            // Movement parameters

            float moveGoInSpeed = 440f;
            float moveReturnSpeed = 110f;

            initialPosition = cardHolder.transform.position;
            Vector3 destination = target.position;

            // The card stops 5 units short on the side it comes from. For example, going from y 0
            // to y 100 ends at 95, and going to y -100 ends at -95.
            bool isMoveNorth = destination.y > initialPosition.y;

            float extraMove = 5f;
            if (isMoveNorth) { extraMove *= -1; }

            destination.y += extraMove; // Stop short a bit to align with the creature put in other tween

            // Duration recalculated with speed
            moveGoInDuration = Vector2.Distance(initialPosition, destination) / moveGoInSpeed;
            moveReturnDuration = Vector2.Distance(initialPosition, destination) / moveReturnSpeed;

            var attackSequence = DOTween.Sequence();

            Sequence flapSequence = DOTween.Sequence();

            var moveInTween = cardHolder.transform.DOMove(destination, moveGoInDuration).SetEase(Ease.InBack);

            flapSequence.Append(moveInTween);
            // The scale tween is inserted at time 0 so it runs alongside the move. Two yoyo loops
            // of half the duration grow the card to 1.3 and back within the move.
            flapSequence.Insert(0f, cardHolder.transform.DOScale(1.3f, moveGoInDuration / 2f).SetLoops(2, LoopType.Yoyo));

            // Appending the flapping motion to the main attacking sequence
            attackSequence.Append(flapSequence);

            // Sorting stays raised for the whole attack; the ResetSortingLayer callback in
            // ReturnToInitialPosition lowers it again.
            StartOverridingSortingLayer();

            SoundsManager.PlaySound(SoundsManager.SoundsHolder.goToAttack);

            // Playing the animation
            await attackSequence.Play().AsyncWaitForCompletion();
        }

        public async Task ReturnToInitialPosition()
        {
            float delay = 0f;

            Sequence returnSequence = DOTween.Sequence();

            // The card goes back to the position saved by MoveTowardsTarget, taking the slower
            // return duration, and sorting resets when it arrives.
            returnSequence.Append(cardHolder.transform.DOMove(initialPosition, moveReturnDuration).SetDelay(delay).SetEase(Ease.OutBack).OnComplete(ResetSortingLayer));

            await returnSequence.Play().AsyncWaitForCompletion();
        }

        public async Task Flinch(bool isRecoilNorth)
        {
            if (flinchSequence != null)
            {
                // A flinch that is still running is completed at once, so its punch offsets end
                // before the new flinch starts.
                if (flinchSequence.IsActive())
                {
                    flinchSequence.Kill(true);
                }
            }

            flinchSequence = DOTween.Sequence();

            // isRecoilNorth selects the sign, so the Y offset of 30 points up or down.
            float rotationDirection = 1 * (isRecoilNorth ? 1 : -1);
            float shakeAmount = 30 * rotationDirection;
            Vector3 shakePosition = cardHolder.transform.position + new Vector3(0, shakeAmount, 0);
            flinchSequence.Insert(0, cardHolder.transform.DOPunchPosition(shakePosition, 0.3f, vibrato: 10, elasticity: 1));


            SoundsManager.PlaySound(SoundsManager.SoundsHolder.hitSounds);

            Vector3 rotation = new Vector3(40, 40, 5);
            // Random.Range with ints excludes the upper bound, so each axis factor is -1, 0 or 1.
            // The rotation on that axis is flipped, kept or dropped.
            rotation.x *= UnityEngine.Random.Range(-1, 2);
            rotation.y *= UnityEngine.Random.Range(-1, 2);
            rotation.z *= UnityEngine.Random.Range(-1, 2);

            HitPauseManager.HitFreeze(.03f);

            // Position punch and rotation punch are both inserted at 0, so they play together for
            // 0.3 s.
            flinchSequence.Insert(0, cardHolder.transform.DOBlendablePunchRotation(rotation, 0.3f, vibrato: 8, elasticity: 1));


            await flinchSequence.AsyncWaitForCompletion();

        }

        public async Task DeathAnimation()
        {
            float toFallDuration = 0.15f;
            float fallDuration = 0.5f;

            float initialNudgeY = 20f;
            float fallDownY = 150f;
            float swingingX = 10f;

            Vector3 currentPosition = cardHolder.transform.position;
            // Random.Range(0, 2) returns 0 or 1, so the card drifts 10 units to the right or left.
            float swingingDirection = swingingX * (UnityEngine.Random.Range(0, 2) == 0 ? 1 : -1);
            Vector3 nudgeDestination = currentPosition + new Vector3(swingingDirection, initialNudgeY, 0);
            // For example, from (0,0) with a drift of +10, the card nudges to (10,20), then falls
            // to (20,-150).
            Vector3 fallDestination = currentPosition + new Vector3(swingingDirection * 2, -fallDownY, 0);

            CanvasGroup canvasGroup = cardCanvas.GetComponent<CanvasGroup>();

            Sequence deathSequence = DOTween.Sequence();
            deathSequence.Append(cardHolder.transform.DOMove(nudgeDestination, toFallDuration).SetEase(Ease.OutQuad));
            deathSequence.Append(cardHolder.transform.DOMove(fallDestination, fallDuration).SetEase(Ease.InQuad));
            // The fade starts 0.2 s in and lasts 0.35 s, so the card is invisible at 0.55 s,
            // before the fall ends at 0.65 s.
            deathSequence.Insert(toFallDuration + .05f, DOTween.To(() => canvasGroup.alpha, x => canvasGroup.alpha = x, 0, fallDuration - .15f));

            await deathSequence.Play().AsyncWaitForCompletion();
        }

        public async Task ShakeCard()
        {
            float duration = 0.3f;
            float strength = 15f;
            int vibrato = 10;
            float randomness = 90f;

            await cardHolder.transform.DOShakePosition(duration, strength, vibrato, randomness, false, true, ShakeRandomnessMode.Harmonic).AsyncWaitForCompletion();
        }

        public async Task ShakeCardHorizontally()
        {
            float duration = 0.2f;

            float punchForce = 15f;

            // The card is punched 15 units left and springs back over 0.2 s.
            await cardHolder.transform.DOPunchPosition(new Vector3(-punchForce, 0, 0), duration, vibrato: 10, elasticity: 1).AsyncWaitForCompletion();
        }

        private void ApplyMoveDownFix()
        {
            if (InputManager.Instance.IsUsingMouse == false)
            {
                MoveCardDown();
                Dezoom();
            }
        }

        public async Task PlayStatusAttackAnimation(AttackInstance attack)
        {
            SoundsManager.PlaySound(SoundsManager.SoundsHolder.statusMove);

            float animationDuration = 0.35f;

            // Only the grow to 1.5 is awaited. The shrink back to 1 starts afterwards, so callers
            // resume while the card is still shrinking.
            await cardHolder.transform.DOScale(1.5f, animationDuration).SetEase(Ease.InOutBack, 1f).AsyncWaitForCompletion();

            cardHolder.transform.DOScale(1f, animationDuration).SetEase(Ease.OutBack);
        }

        private void OnDestroy()
        {
            // Stored tweens are killed without completing, so they stop driving this card's
            // transforms once it is destroyed.
            zoomTween?.Kill(false);
            dezoomTween?.Kill(false);
            moveCardUp?.Kill(false);
            moveCardDown?.Kill(false);

            foreach(var tween in playingTweens.Values)
            {
                tween.Kill(false);
            }

            cardRotationTween?.Kill(false);
        }
    }
}
