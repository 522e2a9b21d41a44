/*
 * Runs the menu shown after a creature is tamed: a panel with the creature's card, a rename field
 * and a confirm button. ShowCreatureTamedMenu makes an unstarted Task and awaits it.
 * CloseMenuButton saves any typed nickname and then starts that Task, which lets the awaiting
 * caller go on. The card is moved over from the board if it is already shown there, and otherwise
 * it is newly instantiated. Awake publishes the component through the static Instance.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using DG.Tweening;

namespace DisplayScripts
{
    public class TamedCreatureDisplay : MonoBehaviour, ICardHolder
    {
        [SerializeField] private GameObject newlyTamedCreaturePanel;
        [SerializeField] private Transform newlyTamedCardParent;
        [SerializeField] private TextMeshProUGUI menuTitle;
        [SerializeField] private LocalizedString tameMenuTitle;
        [SerializeField] private TMP_InputField renameField;
        [SerializeField] private GameObject confirmButton;

        private CreatureInstance displayedTamedCreature;

        /// <summary>
        /// An unstarted Task with an empty body, used as a one-shot signal: awaiting it waits until
        /// Start is called. Start throws if the task was already started, so each opening needs a
        /// fresh one.
        /// </summary>
        private Task completeRenameTask;
        
        
        
        public static TamedCreatureDisplay Instance { get; private set; }
        /// <summary>
        /// False when the panel reference is unset as well as when the panel is inactive.
        /// </summary>
        public bool IsMenuOpen => newlyTamedCreaturePanel != null && newlyTamedCreaturePanel.activeSelf;

        private void Awake() => Instance = this;

        public async Task ShowCreatureTamedMenu(CreatureInstance tamedCreature)
        {
            // A new task per opening, so the task started by the last close doesn't let this await
            // finish at once.
            completeRenameTask = new Task(()=>{});
            displayedTamedCreature = tamedCreature;
            // Cleared so the placeholder, which holds the creature's current name, shows through.
            renameField.text = string.Empty;
            
            ShowPanel();
            ShowCreatureCard(tamedCreature);
            ShowConfirmButton();
            ShowRenameField();
            
            // Waits here until CloseMenuButton starts the task, then fades out the voice clip that
            // ShowCreatureCard played.
            await completeRenameTask;
            SoundsManager.FadeOutCurrentVoiceSound();
        }

        public void CloseMenuButton()
        {
            ClosePanel();
            // Has to run before the creature reference is cleared below, since it writes the
            // nickname onto that creature.
            RenameCreature();
            
            // Starting the task releases the await in ShowCreatureTamedMenu.
            completeRenameTask.Start();
            displayedTamedCreature = null;
        }

        public void GenerateRandomName()
        {
            // Only fills the field; the name is applied when the menu is closed.
            renameField.text = GetRandomName();
        }
        
        private void ShowPanel()
        {
            newlyTamedCreaturePanel.SetActive(true);
            menuTitle.text = tameMenuTitle.GetLocalizedString();
            // With From, the title starts 75 units below this display's own local y and eases back
            // up to where it sits.
            menuTitle.transform.DOLocalMoveY(transform.localPosition.y - 75f, 0.5f).From().SetEase(Ease.OutBack);
        }
        
        private void ShowConfirmButton()
        {
            var canvasGroup = confirmButton.GetComponent<CanvasGroup>();
            // The button can't be clicked during the fade-in. That takes 0.25 s of delay plus 0.35
            // s of fade, and only then are raycasts turned back on.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.DOFade(0, 0.35f).From().SetEase(Ease.InOutSine).SetDelay(0.25f).OnComplete(() => canvasGroup.blocksRaycasts = true);
        }

        private void ShowRenameField()
        {
            var placeholderText = renameField.placeholder.GetComponent<TextMeshProUGUI>();
            // The placeholder shows the creature's current name, so leaving the field empty
            // visibly keeps that name.
            placeholderText.text = displayedTamedCreature.CreatureName;
            
            var canvasGroup = renameField.GetComponent<CanvasGroup>();
            canvasGroup.blocksRaycasts = false;
            canvasGroup.DOFade(0, 0.35f).From().SetEase(Ease.InOutSine).SetDelay(0.25f).OnComplete(() => canvasGroup.blocksRaycasts = true);
        }
        
        private void RenameCreature()
        {
            // Null or empty text leaves the existing nickname untouched.
            if(string.IsNullOrEmpty(renameField.text)) return;
            displayedTamedCreature.Nickname = renameField.text;
        }

        private void ClosePanel()
        {
            newlyTamedCreaturePanel.SetActive(false);
        }

        private void ShowCreatureCard(CreatureInstance creatureInstance)
        {
            // Clears any card from an earlier opening; Unity's Destroy takes effect at the end of
            // the frame.
            foreach (Transform child in newlyTamedCardParent)
            {
                Destroy(child.gameObject);
            }

            // If the board already shows this creature's card, it is reused and not duplicated.
            // When no board manager exists, the ?. gives null and a new card is spawned.
            var existingInBoardCard = BoardDisplayManager.Instance?.GetCardRectTransform(creatureInstance);
            if (existingInBoardCard == null)
            {
                InstantiateCreatureCard(creatureInstance);
            }
            else
            {
                MoveCreatureCard(existingInBoardCard);
            }
            
            SoundsManager.PlayVoiceSound(creatureInstance.CreatureData.PlacedSound);
        }

        private void MoveCreatureCard(RectTransform creatureCard)
        {
            // The card is reparented into the panel, then its local position tweens to zero and
            // its scale to 1 over 0.5 s.
            creatureCard.transform.SetParent(newlyTamedCardParent);
            float duration = 0.5f;
            creatureCard.transform.DOLocalMove(Vector3.zero, duration).SetEase(Ease.OutBack);
            creatureCard.transform.DOScale(1f, duration).SetEase(Ease.OutBack);
        }

        private void InstantiateCreatureCard(CreatureInstance creature)
        {
            var (spawnedCard, creatureCardDisplayer) =
                CardFactory.Instance.InstantiateCreatureCard(creature, newlyTamedCardParent, this);
            
            float duration = 0.5f;
            // With From, the new card starts at twice its size and shrinks to normal.
            spawnedCard.transform.DOScale(2f, duration).From().SetEase(Ease.OutBack);
            creatureCardDisplayer.CardAnimator.overrideSortingLayer = SortingLayer.NameToID("Foreground");
            creatureCardDisplayer.IsFoodPreferenceCensored = true;
            var cardCanvasGroup = spawnedCard.GetComponentInChildren<CanvasGroup>();
            cardCanvasGroup.DOFade(1, duration).From(0).SetEase(Ease.InOutSine);
            // The card's CanvasGroup takes raycasts only after the 0.5 s appear animation.
            DOVirtual.DelayedCall(duration, () => cardCanvasGroup.blocksRaycasts = true);
        }

        public static string GetRandomName()
        {
            // ReSharper disable once StringLiteralTypo
            string[] names = { "Buddy", "Rex", "Fluffy", "Spike", "Fido", "Max", "Bella", "Daisy", "Lucy", "Molly", "Bailey", "Maggie", "Sadie", "Chloe", "Sophie", "Lola", "Zoe", "Stella", "Luna", "Penny", "Coco", "Roxy", "Gracie", "Rosie", "Ruby", "Lily", "Ellie", "Mia", "Lady", "Missy", "Annie", "Ginger", "Abby", "Sasha", "Sandy", "Katie", "Dakota", "Chelsea", "Princess", "Angel", "Emma", "Misty", "Holly", "Maddie", "Heidi", "Samantha", "Shadowfang", "Whiskerina", "Stardust", "Fang", "Nimbus", "Paws", "Phoenix", "Willow", "Mystique", "Thunderpaw", "Aurora", "Midnight", "Sparkle", "Gryphon", "Seraphina", "Nova", "Blizzard", "Fangorn", "Whisper", "Zephyr", "Blaze", "Sable", "Moonbeam", "Draco", "Fae", "Frostbite", "Siren", "Twinkle", "Inferno", "Mystic", "Nebula", "Velvet", "Thunderclaw", "Orion", "Nymph", "Frost", "Stormy", "Shadow", "Eclipse", "Pegasus", "Ember", "Celestia", "Goku", "Vegeta", "Patrick", "John", "Messi", "Donald", "Ronald", "Hero", "Joker", "Pepe", "Ichigo", "Venus", "Gon", "Eren", "Titan", "Alice", "Bob", "Carlos", "Papyrus", "MissingNo", "Mayushii*", "Hououin Kyouma", "Big Smoke", "Prof. Bramble", "Tobin", "Wren", "Corin", "Percival", "Lysander", "Quillon", "Hadrian", "Pipkin", "D. B. Cooper", "Heisenberg", "Fernwick", "FRESHMEAT", "Oswin Marsh", "Wazowski", "Guts", "Mewthree", "Laika", "Einstein", "Eve", "Invincible", "Nemo", "Wallace", "Yoda", "Po", "Leeroy", "Tony", "Gonzalez", "Vince", "Johnny", "Mickey", "Magellan", "Darwin", "Armstrong", "Tesla", "Socrates", "Galileo", "Newton", "Amadeus", "Bach", "Euclid", "Pythagoras", "Plato", "Aristotle", "Aurelius", "Thales", "Al-Khwarizmi", "Alexander", "Leonardo", "Michelangelo", "Raphael", "Donatello", "Moctezuma II", "Moctezuma", "Maxwell", "Lovelace", "Turing", "Pascal", "Descartes", "Kant", "Voltaire", "Dostoevsky", "Fleming", "Curie", "Lavoisier", "Euler", "Blackwell", "Cleopatra", };
           
            // The int overload of Random.Range excludes its upper bound, so every index from 0 to
            // Length-1 can be picked and none is out of range.
            int randomIndex = Random.Range(0, names.Length);
            string name = names[randomIndex];
            return name;
        }
    }
}
