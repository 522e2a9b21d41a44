using DisplayScripts;
using UnityEngine;
using UnityEngine.VFX;

public class VfxFactory : MonoBehaviour
{
    // Method to spawn the VFX
    public static void SpawnVfx(VfxDataScriptableObject vfxData, Transform parent, VfxVariables vfxVariables)
    {
        if (vfxData == null)
        {
            vfxData = ConstantsManager.VfxIndex.defaultVfx;
        }
        GameObject vfxPrefab = ConstantsManager.VfxIndex.vfxPrefab;

        // If board display manager is null => this is the title menu
        if (BoardDisplayManager.Instance == null)
        {
            vfxPrefab = ConstantsManager.VfxIndex.foregroundVfxPrefab;
        }

        // Instantiate the VFX prefab
        GameObject vfxInstance = Instantiate(vfxPrefab, parent);
        vfxInstance.transform.localPosition = vfxData.offset; // Set the position of the VFX
        vfxInstance.transform.localScale = Vector3.one * vfxData.scale;   // Set the scale of the VFX

        // Get the VisualEffect component
        VisualEffect vfxComponent = vfxInstance.GetComponent<VisualEffect>();

        // Assign the VFX asset
        vfxComponent.visualEffectAsset = vfxData.vfx;

        if (vfxData.vfxVariables != null)
        {
            vfxVariables = vfxVariables != null ? vfxVariables + vfxData.vfxVariables : vfxData.vfxVariables;
        }

        if (vfxVariables != null)
        {
            // Set the VFX variables
            foreach (var entry in vfxVariables.vector3s)
            {
                if (vfxComponent.HasVector3(entry.Key))
                {
                    vfxComponent.SetVector3(entry.Key, entry.Value);
                }
            }

            foreach (var entry in vfxVariables.floats)
            {
                if (vfxComponent.HasFloat(entry.Key))
                {
                    vfxComponent.SetFloat(entry.Key, entry.Value);
                }
            }

            foreach (var entry in vfxVariables.ints)
            {
                if (vfxComponent.HasInt(entry.Key))
                {
                    vfxComponent.SetInt(entry.Key, entry.Value);
                }
            }

            foreach (var entry in vfxVariables.bools)
            {
                if (vfxComponent.HasBool(entry.Key))
                {
                    vfxComponent.SetBool(entry.Key, entry.Value);
                }
            }

            foreach (var entry in vfxVariables.colors)
            {
                if (vfxComponent.HasVector4(entry.Key))
                {
                    vfxComponent.SetVector4(entry.Key, entry.Value);
                }
            }

            vfxVariables.textures ??= new();

            foreach (var entry in vfxVariables.textures)
            {
                if (vfxComponent.HasTexture(entry.Key))
                {
                    vfxComponent.SetTexture(entry.Key, entry.Value);
                }
            }
        }

        try
        {
            // Play the sound
            SoundsManager.PlaySound(vfxData.audio);
        }
        catch
        {
            // ignored
        }

        // Destroy the VFX instance after a certain duration (e.g., 5 seconds)
        Destroy(vfxInstance, 5f); // Adjust the duration as needed
    }
}
