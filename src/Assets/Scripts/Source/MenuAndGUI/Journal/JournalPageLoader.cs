/*
 * Opens a journal page from a button click and keeps at most one page open through the static
 * currentPageLoader, which every loader shares. Loading one page unloads the previous one, and
 * cancel or disabling the loader closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class JournalPageLoader : MonoBehaviour
{
    public static JournalPageLoader currentPageLoader;
    public GameObject page;
    private Button pageLoaderButton;
    
    private void Start()
    {
        pageLoaderButton = GetComponent<Button>();
        pageLoaderButton.onClick.AddListener(LoadPage);
    }

    private void Update()
    {
        // Only the loader that opened the current page reacts to cancel, and focus then returns to
        // its own button.
        if (currentPageLoader == this && InputManager.CancelAction.WasPerformedThisFrame())
        {
            UnloadPage();
            InputManager.SelectGameObject(pageLoaderButton.gameObject);
        }
    }

    public void LoadPage()
    {
        if (currentPageLoader != null) currentPageLoader.UnloadPage();
        page.SetActive(true);
        currentPageLoader = this;
        // With a controller, focus moves to the first Button found under the page, if there is
        // one.
        if (!InputManager.Instance.IsUsingMouse)
        {
            var pageButton = page.transform.GetComponentInChildren<Button>();
            var firstButton = pageButton != null ? pageButton.gameObject : null;
            if (firstButton != null) InputManager.SelectGameObject(firstButton);
        }
    }

    public void UnloadPage()
    {
        page.SetActive(false);
        if (currentPageLoader == this) currentPageLoader = null;
    }

    private void OnDisable()
    {
        UnloadPage();
    }
}
