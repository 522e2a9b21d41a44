using UnityEngine;
using UnityEngine.UI;

// The icon of a controller button next to what it does: shown only while the player plays with a controller
public class ControllerGlyph : MonoBehaviour
{
    [SerializeField] private Image glyphImage;

    private void Update()
    {
        glyphImage.enabled = !InputManager.Instance.IsUsingMouse;
    }
}
