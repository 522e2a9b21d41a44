using System;
using System.Collections.Generic;
using Sirenix.Serialization;

// The values of one save file by key (the run's or the global one); SaveManager writes it whole with Odin.
// Get throws when the key is missing or holds another type: SaveManager then returns the caller's default.
[Serializable]
public class SaveData
{
    [OdinSerialize] private Dictionary<string, object> values = new Dictionary<string, object>();

    public T Get<T>(string key)
    {
        return (T)values[key];
    }

    public void Set<T>(string key, T value)
    {
        values[key] = value;
    }
}
