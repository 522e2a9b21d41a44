using System;
using UnityEngine;

// An illustration with the offset it is shown at
[Serializable]
public class OffsetedIllustration
{
    public Sprite illustration;
    public ImageOffset offset;

    public OffsetedIllustration()
    {
    }

    public OffsetedIllustration(OffsetedIllustration other)
    {
        illustration = other?.illustration;
        offset = other?.offset ?? default;
    }
}
