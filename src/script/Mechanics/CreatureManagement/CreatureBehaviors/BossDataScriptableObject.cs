/*
 * Serializes a BossDataScriptableObject reference as the GUID string given by
 * ConstantsManager.BossDataIndex; reading looks the GUID up in that index to recover the object.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class BossDataScriptableObjectFormatter : MinimalBaseFormatter<BossDataScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref BossDataScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.BossDataIndex.GetObject(guid);
	}

	protected override void Write(ref BossDataScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.BossDataIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
