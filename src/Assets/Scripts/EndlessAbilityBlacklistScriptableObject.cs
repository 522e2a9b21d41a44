using UnityEngine;

// The battle config's endless mode blacklist asset; nothing in the game reads its content
public class EndlessAbilityBlacklistScriptableObject : ScriptableObject
{
}
