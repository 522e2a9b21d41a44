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
    /// Causes a creature with this mutation to have an extra attack
    /// Be careful to only have one mutation causing an extra attack, because it is addted for each mutation!
    /// </summary>
    public class AttackMutation : AbstractMutation, IAttackModifier
    {
        public AttackScriptableObject _additionalAttack;

        [SerializeField] private AttackInstance attackInstance;

        /// <summary>
        /// Attack that is being added by this mutation.
        /// Used to remove this attack if the mutation is removed.
        /// </summary>
        public AttackInstance GeneratedAttack => attackInstance;


        public AttackMutation(CreatureInstance owner, AttackScriptableObject additionalAttack) : base(owner)
        {
            _additionalAttack = additionalAttack;

            InitializeAttackInstance();
        }

        /// <summary>
        /// This constructor allows to determine the AttackInstance of the AttackMutation, which unlike using the normal constructor, doesn't get a new attackInstance.
        /// Could be usefull for attacks whichh should keep track of their CurrentNumberOfUses, like in the example of DiaryEventAPI.ReceiveNewAttack.
        /// </summary>
        /// <param name="owner">Owner of the attack</param>
        /// <param name="additionalAttackInstance">Instance of the additional attack</param>
        public AttackMutation(CreatureInstance owner, AttackInstance additionalAttackInstance) : base(owner)
        {
            _additionalAttack = additionalAttackInstance.AttackData;
            attackInstance = additionalAttackInstance;
            InitializeAttackInstance();
        }


        public override void RefreshMutationOwner(CreatureInstance newOwner)
        {
            base.RefreshMutationOwner(newOwner);

            InitializeAttackInstance();
        }

        private void InitializeAttackInstance()
        {
            if (attackInstance == null)
            {
                attackInstance = new AttackInstance(_additionalAttack, Owner, true);
            }
            else
            {
                attackInstance.RefreshAttackProperties(Owner, true);
            }
        }

        public void ModifyAttacks(CreatureInstance creature, ref List<AttackInstance> attackInstances)
        {
            // Doesn't add the attack if the creature already has the exact same attack! This is to make sure that you don't get the attack multiple times due to mutation
            // and to prioritize attacks coming from other sources than this mutation.
            if (attackInstances.Any(x => x.AttackData == _additionalAttack))
                return;

            if (attackInstance == null)
                InitializeAttackInstance();

            attackInstances.Add(attackInstance);
        }
    }
}
