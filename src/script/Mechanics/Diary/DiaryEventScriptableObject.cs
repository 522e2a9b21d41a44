/*
 * Odin formatter that writes a DiaryEventScriptableObject as the GUID string from
 * ConstantsManager.DiaryEventIndex and, on read, replaces the value with that index's object for
 * the GUID.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class DiaryEventScriptableObjectFormatter : MinimalBaseFormatter<DiaryEventScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref DiaryEventScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.DiaryEventIndex.GetObject(guid);
	}

	protected override void Write(ref DiaryEventScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.DiaryEventIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
