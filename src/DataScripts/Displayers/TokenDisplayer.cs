/*
 * Remembers the given token and shows its illustration sprite on the assigned Image each time
 * SetToken is called.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace DisplayScripts
{
    public class TokenDisplayer : MonoBehaviour
    {
        TokenInstance tokenInstance;
        [SerializeField] private Image tokenImageDisplay;

        public void SetToken(TokenInstance token)
        {
            tokenInstance = token;
            tokenImageDisplay.sprite = token.Illustration;
        }
    }
}
