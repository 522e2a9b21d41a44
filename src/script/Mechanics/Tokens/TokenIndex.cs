/*
 * Index of token assets, adding nothing to its base class.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TokenIndex", menuName = "ScriptableObjects/Indexes/Token Index")]
public class TokenIndex : AbstractIndex<TokenScriptableObject>
{
}
