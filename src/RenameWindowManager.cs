/*
 * Shows a modal window for giving one creature a nickname. ShowRenameWindow stores the creature
 * and fills the field, and CompleteRename, the cancel input or CloseRenameWindow ends it with a
 * fade and shrink.
 */
using DG.Tweening;
using Cysharp.Threading.Tasks;
using UnityEngine;
using TMPro;
using DisplayScripts;

public class RenameWindowManager : MonoBehaviour
{
    public bool IsMenuOpen { get; private set; }

    [SerializeField] GameObject panel;
    [SerializeField] GameObject window;

    [SerializeField] TMP_InputField renameField;

    CanvasGroup panelCanvasGroup;

    CreatureInstance currentCreatureToRename;

    void Awake()
    {
        panelCanvasGroup = panel.GetComponent<CanvasGroup>();
    }

    void Update()
    {
        if(IsMenuOpen)
        {
            if (InputManager.CancelAction.WasPressedThisFrame())
            {
                CloseRenameWindow();
            }
        }
    }

    public void ShowRenameWindow(CreatureInstance creatureToRename)
    {
        // A second open request while the window is visible is ignored, so the stored creature
        // cannot be swapped mid-edit.
        if(IsMenuOpen)
        {
            return;
        }    

        panel.SetActive(true);
        panelCanvasGroup.DOKill();
        panelCanvasGroup.DOFade(1, 0.15f).From(0);

        IsMenuOpen = true;
        currentCreatureToRename = creatureToRename;
        window.transform.DOKill();
        window.transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack).From(0f);
        // The placeholder shows the creature's base name, and the field starts with the current
        // nickname or empty when there is none.
        renameField.placeholder.GetComponent<TextMeshProUGUI>().text = creatureToRename.CreatureName;
        renameField.text = creatureToRename.HasNickname ? creatureToRename.Nickname : "";

        if(!InputManager.Instance.IsUsingMouse)
        {
            InputManager.SelectGameObject(renameField.gameObject);
        }
    }

    public async void CloseRenameWindow()
    {
        if(!IsMenuOpen)
        {
            return;
        }

        // Delay by one to avoid conflict with base window cancel
        await UniTask.NextFrame();

        // IsMenuOpen turns false one frame after the close request. The panel is deactivated only
        // when the 0.15s shrink completes.
        IsMenuOpen = false;
        window.transform.DOKill();
        window.transform.DOScale(0f, 0.15f).SetEase(Ease.InBack).OnComplete(() => {
            panel.SetActive(false);
        });

        panelCanvasGroup.DOKill();
        panelCanvasGroup.DOFade(0, 0.15f);
    }

    public void CompleteRename()
    {
        // An empty field leaves the nickname as it was, so clearing the text cannot remove a
        // nickname.
        if(!string.IsNullOrEmpty(renameField.text))
        {
            currentCreatureToRename.Nickname = renameField.text;
        }
        CloseRenameWindow();
    }

    public void GenerateRandomName()
    {
        // Only fills the field. Nothing changes on the creature until CompleteRename.
        renameField.text = TamedCreatureDisplay.GetRandomName();
    }
}
