// Stand-in for an editor plug-in's [Tag] inspector attribute (a tag drop-down in the Inspector), used without a
// using in BiomeEncounterScriptableObject: a plain empty attribute, not the vendor's code.
using System;

public sealed class TagAttribute : Attribute
{
}
