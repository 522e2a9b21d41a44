/*
 * Pairs a diary event's data asset with its own cloned behaviour and the seed that behaviour was
 * initialized with. The seed is serialized so that after Unity deserializes the instance, a fresh
 * behaviour is cloned and initialized with the same seed.
 */
using System;
using UnityEngine;

[Serializable]
public class DiaryEventInstance : ISerializationCallbackReceiver
{
	/// <summary>
	/// Prefers the behaviour's illustration and falls back to the data asset's; it needs
	/// eventEffect to be set.
	/// </summary>
	public Sprite Illustration => eventEffect.GetEventIllustration() ?? eventData.Illustration;

	public DiaryEventScriptableObject EventData => eventData;
	public AbstractDiaryEventBehaviour EventEffect => eventEffect;

	[SerializeField]
	public DiaryEventScriptableObject eventData;

	[SerializeField]
	private AbstractDiaryEventBehaviour eventEffect;
	[SerializeField]
	private string seed = "";
	
	public DiaryEventInstance(DiaryEventScriptableObject _eventData, string randomSeed)
	{
		eventData = _eventData;
		seed = randomSeed;
		InitializeEventEffect(randomSeed);
	}
	
	
	private void InitializeEventEffect(string randomSeed)
	{
		// Cloning gives each instance its own behaviour state instead of sharing the asset's; data
		// with no effect leaves eventEffect null and skips Initialize.
		eventEffect = eventData.eventEffect?.Clone();
		if (eventEffect != null)
			eventEffect.Initialize(this, randomSeed);
	}
	
	void ISerializationCallbackReceiver.OnBeforeSerialize() { }

	void ISerializationCallbackReceiver.OnAfterDeserialize()
	{
		// Rebuilds the behaviour from the stored seed after loading, replacing whatever was
		// deserialized into eventEffect.
		InitializeEventEffect(seed);
	}
}
