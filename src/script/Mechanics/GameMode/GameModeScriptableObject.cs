/*
 * Serializes a GameModeScriptableObject as the GUID string kept by ConstantsManager.GameModeIndex;
 * on deserialization the GUID is resolved back to the object through the same index.
 */
using UnityEngine;
using UnityEngine.Localization;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

public class GameModeScriptableObjectFormatter : MinimalBaseFormatter<GameModeScriptableObject>
{
	private static readonly Serializer<string> StringSerializer = Serializer.Get<string>();

	protected override void Read(ref GameModeScriptableObject value, IDataReader reader)
	{
		string guid = StringSerializer.ReadValue(reader);
		value = ConstantsManager.GameModeIndex.GetObject(guid);
	}

	protected override void Write(ref GameModeScriptableObject value, IDataWriter writer)
	{
		string guid = ConstantsManager.GameModeIndex.GetGuid(value);
		StringSerializer.WriteValue(guid, writer);
	}
}
