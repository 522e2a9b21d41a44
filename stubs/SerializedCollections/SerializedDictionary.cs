// Stand-in for AYellowpaper's SerializedDictionary (AYellowpaper.SerializedCollections): a plain stand-in, not the vendor's code.
using System;
using System.Collections.Generic;

namespace AYellowpaper.SerializedCollections
{
    [Serializable]
    public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
