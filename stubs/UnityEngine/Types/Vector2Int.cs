// Stand-in for UnityEngine.Vector2Int: a plain pair of ints, not Unity's code.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2Int
    {
        public int x;
        public int y;
    }
}
