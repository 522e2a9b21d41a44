using System;

// An entry of a weighted draw; a null item is the chance of drawing nothing
[Serializable]
public struct ItemProbability<T>
{
    public T item;
    public float probability;
}
