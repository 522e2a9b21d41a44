/*
 * Makes Odin serialization store an AttackScriptableObject as its GUID string from
 * ConstantsManager.AttackIndex, and resolve that GUID back through the same index when reading.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class AttackScriptableObjectFormatter : MinimalBaseFormatter<AttackScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref AttackScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.AttackIndex.GetObject(guid);
	}

	protected override void Write(ref AttackScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.AttackIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
