/*
 * Each frame, puts this object's renderer on the sorting layer of the nearest parent Canvas, one
 * order above that canvas.
 */
using UnityEngine;
using UnityEngine.VFX;

public class VFXRendererSortingLayerUpdater : MonoBehaviour
{
    private Renderer vfxRenderer;
    private Canvas parentCanvas;

    void Awake()
    {
        vfxRenderer = GetComponent<Renderer>();
        parentCanvas = GetComponentInParent<Canvas>();
    }

    void Update()
    {
        if (parentCanvas != null && vfxRenderer != null)
        {
            vfxRenderer.sortingLayerID = parentCanvas.sortingLayerID;
            // The +1 makes the effect draw over the canvas at that canvas's current order.
            vfxRenderer.sortingOrder = parentCanvas.sortingOrder + 1;
        }
    }
}
