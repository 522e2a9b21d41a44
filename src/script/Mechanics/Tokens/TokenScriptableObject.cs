/*
 * Stores a TokenScriptableObject as its GUID string from ConstantsManager.TokenIndex and, on read,
 * replaces the value with the index's object for that GUID.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Sirenix.Serialization;

public class TokenScriptableObjectFormatter : MinimalBaseFormatter<TokenScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref TokenScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.TokenIndex.GetObject(guid);
	}

	protected override void Write(ref TokenScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.TokenIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
