/*
 * Writes an ItemScriptableObject reference as its GUID string from ConstantsManager.ItemIndex, and
 * restores it on read by looking that GUID up in the index.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Sirenix.Serialization;

public class ItemScriptableObjectFormatter : MinimalBaseFormatter<ItemScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref ItemScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.ItemIndex.GetObject(guid);
	}

	protected override void Write(ref ItemScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.ItemIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
