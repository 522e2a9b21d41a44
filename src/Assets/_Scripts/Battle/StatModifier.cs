using UnityEngine;

// Collects what effects add to a stat, bonuses and maluses kept apart (the attack display shows both)
public class StatModifier
{
    public int Bonus { get; private set; }
    public int Malus { get; private set; }

    public void Add(int value)
    {
        if (value > 0)
            Bonus += value;
        else
            Malus += value;
    }

    // A malus can't take the stat below zero
    public void ClampMalus(int baseValue)
    {
        Malus = Mathf.Max(Malus, -(baseValue + Bonus));
    }
}
