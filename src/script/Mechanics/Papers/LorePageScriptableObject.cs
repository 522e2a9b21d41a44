/*
 * Odin formatter storing a LorePageScriptableObject as the GUID string from
 * ConstantsManager.LorePageIndex; reading resolves the GUID back to the page through that index.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Sirenix.Serialization;

public class LorePageScriptableObjectFormatter : MinimalBaseFormatter<LorePageScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref LorePageScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.LorePageIndex.GetObject(guid);
	}

	protected override void Write(ref LorePageScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.LorePageIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
