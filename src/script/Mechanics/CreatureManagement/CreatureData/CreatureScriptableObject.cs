/*
 * Stores a CreatureScriptableObject reference as its GUID string from
 * ConstantsManager.CreatureIndex, and turns the stored GUID back into the object through that
 * index on deserialization.
 */
using UnityEngine;
using UnityEngine.Localization;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class CreatureScriptableObjectFormatter : MinimalBaseFormatter<CreatureScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref CreatureScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.CreatureIndex.GetObject(guid);
	}

	protected override void Write(ref CreatureScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.CreatureIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
