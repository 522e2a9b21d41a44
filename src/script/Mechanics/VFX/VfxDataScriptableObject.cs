/*
 * Odin formatter writing a VfxDataScriptableObject as the GUID string from
 * ConstantsManager.VfxIndex; deserialization resolves the GUID back to the object through the same
 * index.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Sirenix.Serialization;

public class VfxDataScriptableObjectFormatter : MinimalBaseFormatter<VfxDataScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref VfxDataScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.VfxIndex.GetObject(guid);
	}

	protected override void Write(ref VfxDataScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.VfxIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
