/*
 * Holds named VFX property values, grouped by type in six string-keyed dictionaries. The +
 * operator merges two sets into a new instance. It copies the left operand first and then the
 * right, so on a key present in both, the right operand's value wins. Apart from the textures null
 * guard, neither operand is changed.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

[Serializable]
public class VfxVariables
{
    public Dictionary<string, Vector3> vector3s = new();
    public Dictionary<string, float> floats = new();
    public Dictionary<string, int> ints = new();
    public Dictionary<string, bool> bools = new();
    public Dictionary<string, Color> colors = new();
    public Dictionary<string, Texture2D> textures = new();
    
    /// <summary>
    /// Example: a.floats {size:1, rate:2} + b.floats {size:3} gives {size:3, rate:2}. A null
    /// operand, or a null dictionary other than textures, throws NullReferenceException.
    /// </summary>
    public static VfxVariables operator +(VfxVariables a, VfxVariables b)
    {
        VfxVariables result = new();

        foreach (var entry in a.vector3s)
        {
            result.vector3s[entry.Key] = entry.Value;
        }
        // Indexer assignment overwrites rather than adds, so a duplicate key replaces the left
        // value and does not throw.
        foreach (var entry in b.vector3s)
        {
            result.vector3s[entry.Key] = entry.Value;
        }

        foreach (var entry in a.floats)
        {
            result.floats[entry.Key] = entry.Value;
        }
        foreach (var entry in b.floats)
        {
            result.floats[entry.Key] = entry.Value;
        }

        foreach (var entry in a.ints)
        {
            result.ints[entry.Key] = entry.Value;
        }
        foreach (var entry in b.ints)
        {
            result.ints[entry.Key] = entry.Value;
        }

        foreach (var entry in a.bools)
        {
            result.bools[entry.Key] = entry.Value;
        }
        foreach (var entry in b.bools)
        {
            result.bools[entry.Key] = entry.Value;
        }

        foreach (var entry in a.colors)
        {
            result.colors[entry.Key] = entry.Value;
        }
        foreach (var entry in b.colors)
        {
            result.colors[entry.Key] = entry.Value;
        }
        
        // Only textures gets this null guard, and it writes the empty dictionary back into the
        // operands themselves, the one side effect of +.
        a.textures ??= new();
        b.textures ??= new();

        foreach (var entry in a.textures)
        {
            result.textures[entry.Key] = entry.Value;
        }
        foreach (var entry in b.textures)
        {
            result.textures[entry.Key] = entry.Value;
        }

        return result;
    }
}
