/*
 * Assigns sprites and anchored positions to two images. Creature data sets both the illustration
 * and the background, while items set only the illustration and leave the background as it was.
 */
using UnityEngine;
using UnityEngine.UI;

// Shows a card's illustration and its background, each at its offset
public class CardIllustrationDisplayer : MonoBehaviour
{
    public Image illustrationImage;
    [SerializeField] private Image backgroundImage;

    public Image BackgroundImage => backgroundImage;

    public static void LoadOffsetedIllustration(Image image, OffsetedIllustration illustration)
    {
        // A null OffsetedIllustration clears the sprite and puts the image at the zero offset,
        // since both ?. reads yield null and default.
        LoadOffsetedIllustration(image, illustration?.illustration, illustration?.offset ?? default);
    }

    public static void LoadOffsetedIllustration(Image image, Sprite illustration, ImageOffset offset)
    {
        image.sprite = illustration;
        // Only the anchored position changes; size and scale stay as set on the image.
        image.rectTransform.anchoredPosition = offset.position;
    }

    public void DisplayIllustration(CreatureInstance creature)
    {
        LoadOffsetedIllustration(illustrationImage, creature.CreatureIllustration);
        LoadOffsetedIllustration(backgroundImage, creature.BackgroundIllustration);
    }

    public void DisplayIllustration(ItemInstance item)
    {
        LoadOffsetedIllustration(illustrationImage, item.ItemData.Illustration);
    }

    public void DisplayCreatureScriptableObject(CreatureScriptableObject creature)
    {
        LoadOffsetedIllustration(illustrationImage, creature.CreatureIllustration);
        LoadOffsetedIllustration(backgroundImage, creature.BackgroundIllustration);
    }
}
