#nullable enable
using DG.Tweening;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

/// <summary>
/// Slides the diary button out of view or back in every frame, depending on whether the pause menu
/// could currently open. This is skipped while Time.timeScale is under 0.1, so the button keeps its
/// place while the game is paused. MoveIn and MoveAway start a tween only when the shown state
/// actually changes, and each kills the other's running tween first. ShowPauseMenu applies the same
/// conditions before pausing.
/// </summary>
public class DiaryIconDisplayer : MonoBehaviour
{
    public GameObject diaryButtonParent;
    public Vector2 buttonAwayDisplacement;
    
    public float moveAwayDuration = 0.35f;
    public float moveInDuration = 0.35f;

    private Vector2 initialParentLocalPosition;

    private bool isButtonShown = true;

    public bool IsMenuOpen { get; private set; } = false;

    public bool blockedByTutorial = false;

    public static DiaryIconDisplayer? Instance { get; private set; }

    // Start is called before the first frame update
    void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Captured once here; both move targets are measured from this position.
        initialParentLocalPosition = diaryButtonParent.transform.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.timeScale < 0.1f)
        {
            return;
        }
        
        var canShow = CanShowPauseMenu();
        
        if (canShow)
        {
            MoveIn();
        }
        else
        {
            MoveAway();
        }
    }

    /// <summary>
    /// Blocked by the tutorial flag, by a missing PauseMenuManager, or when that manager refuses
    /// either pausing or opening a panel.
    /// </summary>
    private bool CanShowPauseMenu()
    {
        if (blockedByTutorial)
        {
            return false;
        }
        
        if (PauseMenuManager.instance == null)
        {
            return false;
        }

        return PauseMenuManager.instance.CanPause() && PauseMenuManager.instance.CanOpenPanel();
    }
    
    public void MoveAway()
    {
        if (!isButtonShown)
        {
            return;
        }
        
        diaryButtonParent.transform.DOKill();
        diaryButtonParent.transform.DOLocalMove(initialParentLocalPosition + buttonAwayDisplacement,
            moveAwayDuration);

        isButtonShown = false;
    }

    public void MoveIn()
    {
        if (isButtonShown)
        {
            return;
        }
        
        diaryButtonParent.transform.DOKill();
        diaryButtonParent.transform.DOLocalMove(initialParentLocalPosition, moveInDuration);

        isButtonShown = true;
    }

    public void ShowPauseMenu()
    {
        if (!CanShowPauseMenu())
        {
            return;
        }
        
        PauseMenuManager.instance.SetPause(true);
    }
}
