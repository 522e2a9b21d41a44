/*
 * Serializes a TalentScriptableObject reference as its GUID string from
 * ConstantsManager.TalentIndex, and recovers the object from that index when the GUID is read
 * back.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Sirenix.Serialization;

public class TalentScriptableObjectFormatter : MinimalBaseFormatter<TalentScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref TalentScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.TalentIndex.GetObject(guid);
	}

	protected override void Write(ref TalentScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.TalentIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
