/*
 * Index of diary event assets, adding nothing to its base class.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DiaryEventIndex", menuName = "ScriptableObjects/Indexes/Diary Event Index")]
public class DiaryEventIndex : AbstractIndex<DiaryEventScriptableObject>
{
}
