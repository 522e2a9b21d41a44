/// <summary>
/// Food types and how a creature reacts to them. Type is a bit mask: Meat 1, Fish 2 and Berries 4,
/// with All = 7 setting all three bits and None equal to NoAlimentation. GetFoodCompatibility tests
/// the creature's liked mask before its neutral mask, so a bit found in both counts as Liked. A
/// mask with several bits counts if any one of them matches, and None matches neither mask, so it
/// returns Disliked; for example, Meat|Fish against a creature that likes only Fish returns Liked.
/// Liked and Compatible share a value. The icon and name helpers read only the liked mask, in meat,
/// fish, berries order, and return an empty string when nothing is liked.
/// </summary>
public class Alimentation
{
    [System.Flags]
    public enum Type
    {
        None = 0,
        NoAlimentation = None,
        Meat = 1 << 0,
        Fish = 1 << 1,
        Berries = 1 << 2,
        All = 7,
    };

    public enum FoodCompatibility
    {
        Liked,
        Compatible = Liked,
        Disliked,
        Neutral,
    }

    public static FoodCompatibility GetFoodCompatibility(CreatureScriptableObject creature, Type foodType)
    {
        if ((creature.LikedFood & foodType) != 0)
        {
            return FoodCompatibility.Liked;
        }
        else if ((creature.NeutralFood & foodType) != 0)
        {
            return FoodCompatibility.Neutral;
        }
        else
        {
            return FoodCompatibility.Disliked;
        }
    }

    public static FoodCompatibility GetFoodCompatibility(CreatureInstance creature, Type foodType)
    {
        return GetFoodCompatibility(creature.CreatureData, foodType);
    }

    public static string GetFoodPreferenceIcons(CreatureInstance creature)
    {
        var icons = "";
        if ((creature.LikedFood & Alimentation.Type.Meat) != 0)
        {
            icons += "<sprite name=carnivore>";
        }
        if ((creature.LikedFood & Alimentation.Type.Fish) != 0)
        {
            icons += "<sprite name=piscivore>";
        }
        if ((creature.LikedFood & Alimentation.Type.Berries) != 0)
        {
            icons += "<sprite name=herbivore>";
        }

        return icons;
    }

    public static string GetFoodPreferenceNames(CreatureInstance creature)
    {
        return GetFoodPreferenceNames(creature.CreatureData);
    }
    public static string GetFoodPreferenceNames(CreatureScriptableObject creature)
    {
        // Each name ends with a space, so liking Meat and Fish gives "Meat Fish " with a trailing
        // space.
        var icons = "";
        if ((creature.LikedFood & Alimentation.Type.Meat) != 0)
        {
            icons += "Meat ";
        }
        if ((creature.LikedFood & Alimentation.Type.Fish) != 0)
        {
            icons += "Fish ";
        }
        if ((creature.LikedFood & Alimentation.Type.Berries) != 0)
        {
            icons += "Berries ";
        }

        return icons;
    }
}
