/*
 * Base class for talent effects. Initialize binds the effect to its TalentInstance and builds an
 * EffectsAPI for that instance, then runs the subclass hook ExtraInitializeLogic, logging any
 * exception instead of rethrowing it. The owner, battle state, position and player-state
 * properties are all read through the bound instance, so use them only after Initialize. The
 * battle-related ones yield null when the owner has no player state or battle. Clone copies the
 * effect through an Odin binary serialize and deserialize round trip.
 */
using System;
using Sirenix.Serialization;
using UnityEngine;

namespace CardEffectsScripts.TalentsScripts
{
    [System.Serializable]
    public abstract class AbstractTalentEffect : AbstractEffect
    {

        /// <summary>
        /// Marked non-serialized, so a copy made by Clone comes back without its instance and needs
        /// Initialize again.
        /// </summary>
        [System.NonSerialized] private TalentInstance talentInstance;

        public override CreatureInstance EffectOwner => TalentOwner;

        protected BattleState BattleState => (TalentOwner?.CurrentPlayerState?.BattleState);
        
        public TalentInstance TalentInstance => talentInstance;

        protected CreatureInstance TalentOwner => talentInstance.Owner;

        protected BattlePosition TalentOwnerBattlePosition => this.BattleState?.GetCreatureBattlePosition(TalentOwner);
        
        protected PlayerState TalentOwnerPlayerState => this.BattleState?.GetCreaturePlayerState(TalentOwner);

        protected EffectsAPI EffectsAPI { get; private set; }

        public void Initialize(TalentInstance talentInstance)
        {
            this.talentInstance = talentInstance;
            EffectsAPI = new EffectsAPI(TalentInstance);
            try
            {
                ExtraInitializeLogic();
            }
            catch (Exception e)
            {
                Debug.LogError("Error during ExtraInitializeLogic of talent effect " + GetType().Name + ": " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// A talent is usable when its blocker list is missing or empty; any single blocker
        /// disables it.
        /// </summary>
        public virtual bool CanUseTalent()
        {
            if (TalentInstance?.TalentBlockers == null)
                return true;
            
            return TalentInstance?.TalentBlockers?.Count == 0;
        }

        public virtual void ExtraInitializeLogic()
        {
        }

        public virtual AbstractTalentEffect Clone()
        {
            return SerializationUtility.DeserializeValue<AbstractTalentEffect>(SerializationUtility.SerializeValue<AbstractTalentEffect>(this, DataFormat.Binary), DataFormat.Binary);
        }
    }
}
