using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace CardEffectsScripts.TalentsScripts
{


/// <summary>
/// Mutations are the way to modify talents, togther with tokens.
/// Talents and tokens can't know about each other (because some are shared between creatures), which is why you should only ever have ONE token or talent causing a mutation!
/// </summary>
    [System.Serializable]
    public abstract class AbstractMutation
    {
        [System.NonSerialized]
        private CreatureInstance _owner;

        public CreatureInstance Owner
        {
            get => _owner;
            set => _owner = value;
        }

        public AbstractMutation(CreatureInstance owner)
        {
            this.Owner = owner;
        }

        public virtual void RefreshMutationOwner(CreatureInstance newOwner)
        {
            Owner = newOwner;
        }
    }
}
