// Whatever causes an effect in battle: an attack, a talent, a token, an item, an AI controller
public interface IEffectSource
{
    PlayerState GetEffectPlayerState();
    CreatureInstance TryGetSourceCreature();
}
