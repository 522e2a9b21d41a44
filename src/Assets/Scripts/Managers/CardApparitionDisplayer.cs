/*
 * Animates a card's parent object into and out of view, as awaitable tasks so callers can wait
 * until the motion ends. AppearCard moves the parent under appearPosition at 1.5x scale and
 * shrinks it to normal while fading it in. It then returns the parent to its former parent and
 * slides it back to its old local position. DisappearCard moves the parent under
 * disappearPosition, travels to its centre at 200 pixels per second, then drops, fades and
 * shrinks. Each method sets a flag on the card while its animation runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using DisplayScripts;
using DG.Tweening;

public class CardApparitionDisplayer : MonoBehaviour
{
    public async Task AppearCard(AbstractCardDisplayer card, RectTransform appearPosition)
    {
        card.IsPlayingAppearAnimation = true;
        var cardParent = card.transform.parent;
        var cardGrandparent = cardParent.parent;
        var initialLocalPos = cardParent.localPosition;
        // Keeps the world z across reparenting, so the card stays at its original depth while x
        // and y move to the new parent.
        var originalZ = cardParent.position.z;
        cardParent.transform.SetParent(appearPosition);
        cardParent.transform.localPosition = Vector3.zero;
        cardParent.transform.position = new Vector3(cardParent.position.x, cardParent.position.y, originalZ);
        cardParent.transform.localScale = Vector3.one * 1.5f;
        CanvasGroup canvasGroup = cardParent.GetComponent<CanvasGroup>();

        Sequence seq1 = DOTween.Sequence();
        seq1.Append(cardParent.DOScale(1f, 0.35f).SetEase(Ease.OutBack));
        // From() makes alpha run from 0 up to its current value over 0.1 s, a fade-in alongside
        // the scale.
        seq1.Insert(0, DOTween.To(() => canvasGroup.alpha, x => canvasGroup.alpha = x, 0, 0.1f).From() );
        await seq1.Play().AsyncWaitForCompletion();

        // worldPositionStays is true, so the card stays where it appeared and the next move
        // carries it home from there.
        cardParent.transform.SetParent(cardGrandparent, true);

        Sequence seq2 = DOTween.Sequence();
        seq2.Append(cardParent.DOLocalMove(initialLocalPos, 0.5f));
        seq2.Insert(0, cardParent.DOScale(1f, 0.5f));
        await seq2.Play().AsyncWaitForCompletion();
        card.IsPlayingAppearAnimation = false;
    }

    public async Task DisappearCard(AbstractCardDisplayer card, RectTransform disappearPosition)
    {
        card.IsPlayingDisappearAnimation = true;
        var cardParent = card.transform.parent;
        var originalZ = cardParent.position.z;
        cardParent.transform.SetParent(disappearPosition);
        cardParent.transform.position = new Vector3(cardParent.position.x, cardParent.position.y, originalZ);

        // Measured after reparenting but before moving, so a card 400 pixels away takes 2 seconds
        // to approach.
        float animTravelDistance = Vector2.Distance(disappearPosition.position, cardParent.transform.position);

        float travelSpeedPPS = 200f; // Travel 200 Pixels Per Second
        float animationDuration = animTravelDistance / travelSpeedPPS;
        CanvasGroup canvasGroup = cardParent.GetComponent<CanvasGroup>();

        Sequence seq1 = DOTween.Sequence();
        seq1.Append(cardParent.DOLocalMove(Vector3.zero, animationDuration).SetEase(Ease.OutBack));
        Sequence seq2 = DOTween.Sequence();
        // After reaching the centre, the card moves 100 units down over 0.4 s. From 0.15 s it
        // fades out and halves its scale over 0.25 s, so all three end together.
        seq2.Append(cardParent.transform.DOBlendableLocalMoveBy(Vector3.down * 100, 0.4f));
        seq2.Insert(0.15f, DOTween.To(() => canvasGroup.alpha, x => canvasGroup.alpha = x, 0, 0.25f));
        seq2.Insert(0.15f, cardParent.transform.DOScale(0.5f, 0.25f));
        // Appending seq2 makes the exit motion start only after the approach has finished.
        seq1.Append(seq2);
        await seq1.Play().AsyncWaitForCompletion();
        card.IsPlayingDisappearAnimation = false;
    }
}
