/*
 * An index asset of keyword scriptable objects; its class body adds nothing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "KeywordIndex", menuName = "ScriptableObjects/Indexes/Keyword Index")]
public class KeywordIndex : AbstractIndex<KeywordScriptableObject>
{
}
