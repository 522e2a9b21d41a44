using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine.Serialization;

/// <summary>
/// This class is the basic template for an item.  
/// </summary>
[System.Serializable]
public abstract class AbstractItemEffect
{
    [System.NonSerialized]
    private ItemInstance _itemInstance;
    [System.NonSerialized]
    private CreatureInstance _target;
    
    public ItemInstance ItemInstance => _itemInstance;
    protected CreatureInstance Target => _target;
    protected BattleManager _BattleManager => Target?.CurrentPlayerState?.BattleState?.BattleManager;
    
    /// <summary>
    /// Communication channel (see EffectsAPI.cs)
    /// </summary>
    protected EffectsAPI EffectsAPI { get; private set; }

    #region Awake
    public void Initialize(ItemInstance itemInstance)
    {
        _itemInstance = itemInstance;
        EffectsAPI = new EffectsAPI(itemInstance);
        OnInitialize();
    }

    /// <summary>
    /// Called every time the scriptable object is loaded
    /// </summary>
    protected virtual void OnInitialize()
    {
    }

    #endregion

    #region Life cycle

    /// <summary>
    /// This method is executed when the item is used in combat.
    /// </summary>
    public async Task<bool> UseItem(CreatureInstance target)
    {
        _target = target;

        return await OnUseItem();
    }

    /// <summary>
    /// Modify this abstract method to add new effects.
    /// </summary>
    protected virtual async Task<bool> OnUseItem()
    {
        await Task.CompletedTask;
        return true;
    }

    #endregion

    /// <summary>
    /// Heals the target, inside or outside of battle.
    /// </summary>
    protected async Task HealTarget(int amount)
    {
        if(_BattleManager != null)
        {
            await EffectsAPI.HealCreature(Target, amount);
        }
        else
        {
            EffectsAPI.PlayVfx(ConstantsManager.VfxIndex.healVfx, Target);
            HealContext context = GetHealContext(amount);
            await RunManager.Instance.HealCardOutsideOfBattle(context);
        }
    }
    
    public virtual string GetArrowTextCreatureHover(CreatureInstance hoveredCreature)
    {
        return "";
    }
    
    public virtual string GetItemDescription(bool forceEnglish = false)
    {
        string itemDescription = forceEnglish ? EffectsAPI.GetStringInSpecificLanguage(ItemInstance.ItemData.ItemDescriptionLocalizedString, "en") : ItemInstance.ItemData.ItemDescription;
        string flavorText = forceEnglish ? EffectsAPI.GetStringInSpecificLanguage(ItemInstance.ItemData.ItemFlavorTextLocalizedString, "en") : ItemInstance.ItemData.ItemFlavorText;
        if(flavorText != "")
        {
            return $"{itemDescription}\n\n<color=#707070><i>{flavorText}";
        }
        return itemDescription;
    }
    
    private HealContext GetHealContext(int _healValue)
    {
        return new HealContext {healValue = _healValue, target = Target, healingSource = ItemInstance};
    }

    public virtual bool IsInfiniteUse()
    {
        return false;
    }

    public virtual AbstractItemEffect Clone()
    {
        return MemberwiseClone() as AbstractItemEffect;
    }

    /// <summary>
    /// Override this to get the list of attacks that will be displayed in the inspector
    /// </summary>
    public virtual List<AttackInstance> GetAttacksToDisplay()
    {
        return new List<AttackInstance>();
    }

    /// <summary>
    /// Override this to get the list of talents that will be displayed in the inspector
    /// </summary>
    public virtual List<TalentInstance> GetTalentsToDisplay()
    {
        return new List<TalentInstance>();
    }
}
