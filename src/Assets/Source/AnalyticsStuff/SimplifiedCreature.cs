/*
 * Value snapshot of one creature for run telemetry. The constructor copies the creature's data
 * asset name, nickname, health, speed, danger level and four mutation flags. It then turns every
 * talent and attack into a SimplifiedTalent or SimplifiedMove, in enumeration order. Only
 * primitives and strings are stored, so the snapshot does not follow the live creature afterwards.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SimplifiedCreature
{
    public string creatureName;
    public string nickname;
    public int currentHealth;
    public int maxHealth;
    public int speed;
    public int dangerLevel;
    public bool hasHealthMutation = false;
    public bool hasSpeedMutation = false;
    public bool hasAttackMutation = false;
    public bool hasTalentMutation = false;
    public List<SimplifiedTalent> talents = new();

    public List<SimplifiedMove> moves = new();

    public SimplifiedCreature(CreatureInstance creatureInstance)
    {
        creatureName = creatureInstance.CreatureData.name;
        nickname = creatureInstance.Nickname;
        currentHealth = creatureInstance.CurrentHealth;
        maxHealth = creatureInstance.MaxHealth;
        speed = creatureInstance.Speed;
        dangerLevel = creatureInstance.DangerLevel;
        hasHealthMutation = creatureInstance.HasMaxHealthMutations;
        hasSpeedMutation = creatureInstance.HasSpeedMutations;
        hasAttackMutation = creatureInstance.HasAttackMutations;
        hasTalentMutation = creatureInstance.HasTalentMutations;

        foreach (TalentInstance talent in creatureInstance.TalentInstances)
        {
            talents.Add(new SimplifiedTalent(talent));
        }

        foreach (AttackInstance move in creatureInstance.AttackInstances)
        {
            moves.Add(new SimplifiedMove(move));
        }
    }
}
