using System;
using UnityEngine;

// Where an illustration sits in the image that shows it (its anchored position)
[Serializable]
public struct ImageOffset
{
    public Vector2 position;
}
