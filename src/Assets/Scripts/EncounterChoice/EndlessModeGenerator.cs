using System.Collections.Generic;
using System.Linq;

// Endless mode's waves after the encounters; its token modifier gives endless abominations Oppression's extra damage
public class EndlessModeGenerator : ITokenModifier
{
    public static ITokenModifier TokenModifier { get; } = new EndlessModeGenerator();

    private readonly EffectsAPI effectsAPI = new EffectsAPI(null);

    public int Priority => 0;

    // The wave of a battle of an endless run, from 0; -1 for the run's own encounters and outside of endless mode
    public static int GetWaveIndex(int battleNumber)
    {
        if (GameModeManager.CurrentRules.bossMode != GameRules.BossMode.Endless)
        {
            return -1;
        }
        int waveIndex = battleNumber - ConstantsManager.BattleConfig.encounters.encounters.Count;
        return waveIndex >= 0 ? waveIndex : -1;
    }

    public static bool IsEndlessAbomination(CreatureInstance creature)
    {
        return ConstantsManager.BattleConfig.endlessAbominationGenerator.creatureTableReference.value.entries
            .Any(entry => entry.item == creature.CreatureData);
    }

    public void ModifyTokens(CreatureInstance creature, ref List<TokenInstance> tokenInstances)
    {
        int amount = OppressionAttackEffect.GetExtraDamage();
        if (amount > 0 && IsEndlessAbomination(creature))
        {
            tokenInstances.Add(effectsAPI.GenerateSituationalToken(creature, ConstantsManager.BattleConfig.attackToken, amount));
        }
    }
}
