using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DisplayScripts
{
    // Tells the card's holder that the card's button was pressed (clicked or submitted)
    [RequireComponent(typeof(Button))]
    public class CardPressedHandler : MonoBehaviour
    {
        public UnityAction onCardPressed;
        private Button cardButton;

        public Button CardButton => cardButton != null ? cardButton : cardButton = GetComponent<Button>();

        private void Awake()
        {
            CardButton.onClick.AddListener(() => onCardPressed?.Invoke());
        }
    }
}
