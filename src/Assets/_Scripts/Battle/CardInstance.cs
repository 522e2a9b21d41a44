using System;

// A card the player can see and choose: a creature or an item
[Serializable]
public abstract class CardInstance
{
    public abstract string CardName { get; }
}
