using System;
using System.Collections.Generic;
using Sirenix.Serialization;

// One save file's values by key; Get throws on a missing key or another type (SaveManager then uses the default)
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
