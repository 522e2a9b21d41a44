/*
 * Index of VFX data assets that also holds default and heal entries and two editor-set prefabs.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VfxIndex", menuName = "ScriptableObjects/Indexes/Vfx Index")]
public class VfxIndex : AbstractIndex<VfxDataScriptableObject>
{
    public VfxDataScriptableObject defaultVfx;
    public VfxDataScriptableObject healVfx;
    public GameObject vfxPrefab;
    public GameObject foregroundVfxPrefab;
}
