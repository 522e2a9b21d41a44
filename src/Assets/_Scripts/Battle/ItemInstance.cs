/*
 * Runtime copy of an item card. It pairs the shared ItemScriptableObject with its own cloned
 * effect and a non-serialized player state that its holder sets. The effect is checked each time
 * it is read through ItemEffect and rebound to this instance when it points elsewhere, as it can
 * after loading or a snapshot restore. Descriptions come from the effect when it provides one and
 * otherwise from the item data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ItemInstance : CardInstance, IEffectSource, IKeywordable
{
    [SerializeField]
    private ItemScriptableObject itemData;

    [SerializeField]
    private AbstractItemEffect itemEffect;

    /// <summary>
    /// Not serialized; it stays null until the holder assigns it.
    /// </summary>
    [NonSerialized]
    private PlayerState currentPlayerState;

    public ItemInstance(ItemScriptableObject itemData)
    {
        this.itemData = itemData;
        itemEffect = itemData.itemEffect?.Clone();
        itemEffect?.Initialize(this);
    }

    public ItemScriptableObject ItemData => itemData;

    // A loaded or copied effect still points at another instance until it is initialized with this one
    public AbstractItemEffect ItemEffect
    {
        get
        {
            // Compared by reference, so the effect is initialized again only when it is bound to
            // another object.
            if (itemEffect != null && itemEffect.ItemInstance != this)
                itemEffect.Initialize(this);

            return itemEffect;
        }
    }

    public PlayerState CurrentPlayerState
    {
        get => currentPlayerState;
        set => currentPlayerState = value;
    }

    public string ItemName => itemData.ItemName;

    public override string CardName => ItemName;

    public Color CardColor => itemData.CardColor;

    public bool IsNonTargetable => itemData.IsNonTargetable;

    /// <summary>
    /// The effect's text wins; a null effect or a null text falls back to the data's description.
    /// </summary>
    public string GetDescription() => ItemEffect?.GetItemDescription() ?? itemData.ItemDescription;

    public string GetEnglishDescription() =>
        ItemEffect?.GetItemDescription(true) ?? EffectsAPI.GetStringInSpecificLanguage(itemData.ItemDescriptionLocalizedString, "en");

    public List<KeywordScriptableObject> GetAdditionalKeywords() => itemData.GetAdditionalKeywords();

    public List<KeywordScriptableObject> GetBlacklistKeywords() => itemData.GetBlacklistKeywords();

    PlayerState IEffectSource.GetEffectPlayerState() => currentPlayerState;

    CreatureInstance IEffectSource.TryGetSourceCreature() => null;

    public class ItemInstanceSnapshot
    {
        private readonly PlayerState currentPlayerState;
        private readonly AbstractItemEffect itemEffect;

        public ItemInstanceSnapshot(ItemInstance itemInstance)
        {
            currentPlayerState = itemInstance.currentPlayerState;
            // Copied at capture so that later changes to the live effect do not reach the
            // snapshot.
            itemEffect = itemInstance.itemEffect?.Clone();
        }

        public void Restore(ItemInstance itemInstance)
        {
            itemInstance.currentPlayerState = currentPlayerState;
            // Not initialized here: the ItemEffect getter binds it to the item on its next read.
            itemInstance.itemEffect = itemEffect?.Clone();
        }
    }
}
