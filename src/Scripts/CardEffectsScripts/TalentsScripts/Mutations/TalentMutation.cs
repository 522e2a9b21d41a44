using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using Task = System.Threading.Tasks.Task;

namespace CardEffectsScripts.TalentsScripts
{
    /// <summary>
    /// Causes a creature with this mutation to have an extra talent
    /// Be careful to only have one mutation causing an extra talent, because it is addted for each mutation!
    /// </summary>
    public class TalentMutation : AbstractMutation, ITalentModifier
    {
        public TalentScriptableObject _additionalTalent;

        [SerializeField] private TalentInstance talentInstance;


        /// <summary>
        /// Talent that is being added by this mutation.
        /// </summary>
        public TalentInstance GeneratedTalent => talentInstance;


        public TalentMutation(CreatureInstance owner, TalentScriptableObject additionalTalent) : base(owner)
        {
            _additionalTalent = additionalTalent;

            InitializeTalentInstance();
        }

        /// <summary>
        /// This constructor allows to determine the TalentInstance of the TalentMutations, which unlike using the normal constructor, doesn't get a new talentInstance.
        /// </summary>
        /// <param name="owner">Owner of the talent</param>
        /// <param name="additionalTalentInstance">Instance of the additional talent</param>
        public TalentMutation(CreatureInstance owner, TalentInstance additionalTalentInstance) : base(owner)
        {
            _additionalTalent = additionalTalentInstance.TalentData;
            talentInstance = additionalTalentInstance;
            InitializeTalentInstance();
        }

        public override void RefreshMutationOwner(CreatureInstance newOwner)
        {
            base.RefreshMutationOwner(newOwner);
            InitializeTalentInstance();
        }

        private void InitializeTalentInstance()
        {
            if (talentInstance == null)
            {
                talentInstance = new TalentInstance(_additionalTalent, Owner, true);
            }
            else
            {
                talentInstance.RefreshTalentProperties(Owner, true);
            }
        }

        public void ModifyTalent(CreatureInstance creature, ref List<TalentInstance> talentInstances)
        {
            // Doesn't add the talent if the creature already has the exact same talent! This is to make sure that you don't get the talent multiple times due to mutation
            // and to prioritize talents coming from other sources than this mutation.
            if (talentInstances.Any(x => x.TalentData == _additionalTalent))
                return;

            if (talentInstance == null)
                InitializeTalentInstance();

            talentInstances.Add(talentInstance);
        }
    }
}
