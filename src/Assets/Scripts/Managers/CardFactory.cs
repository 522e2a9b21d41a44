/*
 * Creates card objects from card instances, picking the prefab by card kind and wiring up the
 * displayer found in the spawned object. InstantiateCard sends creature and item instances to
 * their own paths; any other card type returns (null, null), so callers must check the result.
 * Awake keeps a single static Instance.
 */
using UnityEngine;
using DisplayScripts;

/// <summary>
/// A factory class used to spawn card gameObjects
/// </summary>
public class CardFactory : MonoBehaviour
{
    [SerializeField]
    GameObject itemCardPrefab;
    [SerializeField]
    GameObject creatureCardPrefab;
    [SerializeField]
    GameObject fullscreenCreatureCardPrefab;

    public static CardFactory Instance 
    { 
        get;
        private set;
    }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Destroys only this component on a later duplicate, not its GameObject.
            Destroy(this);
        }
        else 
        {
            Instance = this;
        }
    }

    public (GameObject, AbstractCardDisplayer) InstantiateCard(CardInstance card, Transform parent, ICardHolder cardHolder)
    {
        if (card is CreatureInstance creature)
        {
            var instantiatedObject = InstantiateCreatureCard(creature, parent, cardHolder);
            return (instantiatedObject.Item1, instantiatedObject.Item2);
        }
        if (card is ItemInstance item)
        {
            var instantiatedObject = InstantiateItemCard(item, parent, cardHolder);
            return (instantiatedObject.Item1, instantiatedObject.Item2);
        }
        return (null, null);
    }

    public (GameObject, CreatureCardDisplayer) InstantiateCreatureCard(CreatureInstance creature, Transform parent, ICardHolder cardHolder)
    {
        // Creatures whose data has the Fullscreen card type use the fullscreen prefab; all others
        // use the standard creature prefab.
        var usedPrefab = creature.CreatureData.CardType == CreatureScriptableObject.CreatureCardType.Fullscreen 
            ? fullscreenCreatureCardPrefab : creatureCardPrefab;
        GameObject temporaryReference = Instantiate(usedPrefab, parent);
        // The displayer may sit on a child of the spawned root, so it is searched for in children.
        // The tuple returns both the root and the displayer.
        CreatureCardDisplayer creatureCardDisplayer = temporaryReference.GetComponentInChildren<CreatureCardDisplayer>();
        creatureCardDisplayer.DisplayCreature(creature);
        // Creature displayers also receive the current DecisionManager instance, which item
        // displayers do not.
        creatureCardDisplayer.DecisionManager = DecisionManager.Instance;
        creatureCardDisplayer.CardHolder = cardHolder;
        // For both prefab choices, the name is built from the standard creature prefab's name plus
        // the creature's name.
        temporaryReference.name = creatureCardPrefab.name + " " + creature.CreatureData.CreatureName;
        return (temporaryReference, creatureCardDisplayer);
    }

    public (GameObject, ItemCardDisplayer itemCardDisplayer) InstantiateItemCard(ItemInstance item, Transform parent, ICardHolder cardHolder)
    {
        GameObject temporaryReference = Instantiate(itemCardPrefab, parent);
        ItemCardDisplayer itemCardDisplayer = temporaryReference.GetComponentInChildren<ItemCardDisplayer>();
        itemCardDisplayer.DisplayItem(item);
        itemCardDisplayer.CardHolder = cardHolder;
        return (temporaryReference, itemCardDisplayer);
    }
}
