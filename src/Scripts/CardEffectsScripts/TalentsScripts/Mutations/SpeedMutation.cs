using Sirenix.OdinInspector;
using Sirenix.Serialization;

namespace CardEffectsScripts.TalentsScripts
{
    /// <summary>
    /// Use your mutations wisely!
    ///
    /// You can use mutations to increase the speed of a creature by using a +1 speed talent with a 
    /// -1 speed token if the creature has this token.
    /// Do NOT use a token to give +1 speed and use the same mutation for all creatures, because that
    /// would increase the speed for all creatures (if they had the token).
    /// </summary>
    public class SpeedMutation : AbstractMutation, ISpeedModifier
    {
        public int speedBoost = 1;

        public SpeedMutation(CreatureInstance owner) : base(owner)
        {
        }

        public SpeedMutation(CreatureInstance owner, int speedBoost) : base(owner)
        {
            this.speedBoost = speedBoost;
        }

        public void ModifySpeed(CreatureInstance creature, ref int speed)
        {
            speed += speedBoost;
        }
    }
}
