using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace CardEffectsScripts.TalentsScripts
{
    /// <summary>
    /// Use your mutations wisely!
    ///
    /// You can use mutations to increase the health of a creature by using a +10 health talent with a 
    /// -10 health token if the creature has this token.
    /// Do NOT use a token to give +10 health and use the same mutation for all creatures, because that
    /// would increase the max health for all creatures (if they had the token).
    /// </summary>
    public class MaxHealthMutation : AbstractMutation, IMaxHealthModifier
    {
        public int healthBoost = 1;

        public MaxHealthMutation(CreatureInstance owner) : base(owner)
        {
        }

        public MaxHealthMutation(CreatureInstance owner, int healthBoost) : base(owner)
        {
            this.healthBoost = healthBoost;
        }

        public void ModifyMaxHealth(CreatureInstance creature, ref int maxHealth)
        {
            maxHealth += healthBoost;
        }
    }
}
