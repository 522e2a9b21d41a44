/*
 * Builds the game's input actions in code on the first read of Actions: a UI map for navigation
 * and pointer, and a Game map for shortcuts, with the whole asset enabled. The static accessors
 * look actions up by "Map/Name" path, so they work before any instance exists, while Instance (set
 * in Awake) holds the mouse flag and selection memory. Each frame, Update decides whether the
 * player is on mouse or on keyboard/controller and remembers the last selected UI element so focus
 * can return to it. Start gives the same actions to the scene's UI input module, so EventSystem
 * navigation uses these bindings. Screen-space helpers test whether UI covers a point.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

// The game's input actions, whether the player uses the mouse or a keyboard/controller, and UI selection
public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Static, so every InputManager and every static caller shares the one enabled asset.
    /// </summary>
    private static InputActionAsset actions;

    public static InputManager Instance { get; private set; }

    private static InputActionAsset Actions => actions ??= CreateActions();

    public static InputAction MoveAction => FindAction("UI/Navigate");
    public static InputAction SubmitAction => FindAction("UI/Submit");
    public static InputAction CancelAction => FindAction("UI/Cancel");
    public static InputAction PauseMapAction => FindAction("Game/PauseMap");
    public static InputAction InventoryAction => FindAction("Game/Inventory");
    public static InputAction ContinueDialogueAction => FindAction("Game/ContinueDialogue");
    public static InputAction AccessAttacksAction => FindAction("Game/AccessAttacks");
    public static InputAction RightClickMenuAction => FindAction("Game/RightClickMenu");

    /// <summary>
    /// Starts true; Update turns it off on a non-mouse press and back on with any mouse activity.
    /// </summary>
    public bool IsUsingMouse { get; private set; } = true;
    public GameObject CurrentSelectedUIElement => EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
    public Vector2 MousePosition => FindAction("UI/Point").ReadValue<Vector2>();

    private Vector2 lastMousePosition;
    private Vector2 lastVirtualCursorPosition;
    private GameObject lastSelected;

    private void Awake()
    {
        // The last instance to wake is the one used; GetVirtualCursorPosition and other Instance
        // readers need an Awake to have run.
        Instance = this;
    }

    private void Start()
    {
        // If the scene has no UI input module, nothing is rewired.
        InputSystemUIInputModule module = FindFirstObjectByType<InputSystemUIInputModule>();
        if (module != null)
        {
            module.actionsAsset = Actions;
            // InputActionReference.Create wraps each action for the module's reference fields.
            module.move = InputActionReference.Create(MoveAction);
            module.submit = InputActionReference.Create(SubmitAction);
            module.cancel = InputActionReference.Create(CancelAction);
        }
    }

    private void Update()
    {
        Vector2 mousePosition = MousePosition;
        // Mouse use means the pointer moved since last frame, a left or right click, or any
        // scroll.
        bool mouseUsed = mousePosition != lastMousePosition || FindAction("UI/Click").WasPressedThisFrame()
            || FindAction("UI/RightClick").WasPressedThisFrame() || FindAction("UI/ScrollWheel").ReadValue<Vector2>() != Vector2.zero;
        lastMousePosition = mousePosition;
        if (mouseUsed)
        {
            IsUsingMouse = true;
        }
        else if (IsUsingMouse && Actions.actionMaps.Any(map => map.actions.Any(action => action.WasPressedThisFrame())))
        {
            IsUsingMouse = false;
            // On switching with nothing selected, focus returns to the last selected object if it
            // is still active, else to the EventSystem's first selected object.
            if (CurrentSelectedUIElement == null)
            {
                bool canReselect = lastSelected != null && lastSelected.activeInHierarchy;
                SelectGameObject(canReselect ? lastSelected : EventSystem.current?.firstSelectedGameObject);
            }
        }
        // Recorded every frame, so a selection lost to a mouse click can be restored on the next
        // key press.
        if (CurrentSelectedUIElement != null)
        {
            lastSelected = CurrentSelectedUIElement;
        }
    }

    /// <summary>
    /// throwIfNotFound is true: a wrong path throws instead of returning null.
    /// </summary>
    public static InputAction FindAction(string actionNameOrId) => Actions.FindAction(actionNameOrId, true);

    private static InputActionAsset CreateActions()
    {
        InputActionAsset asset = ScriptableObject.CreateInstance<InputActionAsset>();
        InputActionMap ui = asset.AddActionMap("UI");
        // PassThrough reports every value change from any bound control, without picking one
        // control over the others.
        InputAction navigate = ui.AddAction("Navigate", InputActionType.PassThrough);
        // Arrows and WASD feed the same 2D vector.
        navigate.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow").With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow")
            .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s").With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
        navigate.AddBinding("<Gamepad>/dpad");
        navigate.AddBinding("<Gamepad>/leftStick");
        AddAction(ui, "Submit", InputActionType.Button, "<Keyboard>/enter", "<Gamepad>/buttonSouth");
        AddAction(ui, "Cancel", InputActionType.Button, "<Keyboard>/escape", "<Gamepad>/buttonEast");
        AddAction(ui, "Point", InputActionType.Value, "<Mouse>/position");
        AddAction(ui, "Click", InputActionType.Button, "<Mouse>/leftButton");
        AddAction(ui, "RightClick", InputActionType.Button, "<Mouse>/rightButton");
        AddAction(ui, "ScrollWheel", InputActionType.Value, "<Mouse>/scroll");
        InputActionMap game = asset.AddActionMap("Game");
        AddAction(game, "PauseMap", InputActionType.Button, "<Keyboard>/escape", "<Gamepad>/start");
        AddAction(game, "Inventory", InputActionType.Button, "<Keyboard>/i", "<Gamepad>/buttonNorth");
        // Bindings overlap between actions (Enter, Escape, left mouse, south button); each action
        // still fires on its own.
        AddAction(game, "ContinueDialogue", InputActionType.Button, "<Keyboard>/space", "<Keyboard>/enter", "<Mouse>/leftButton", "<Gamepad>/buttonSouth");
        AddAction(game, "AccessAttacks", InputActionType.Button, "<Keyboard>/tab", "<Gamepad>/buttonWest");
        AddAction(game, "RightClickMenu", InputActionType.Button, "<Mouse>/rightButton", "<Keyboard>/r", "<Gamepad>/rightShoulder");
        // Enabling the asset enables every map at once, so no action needs enabling before it is
        // read.
        asset.Enable();
        return asset;
    }

    private static void AddAction(InputActionMap map, string name, InputActionType type, params string[] bindings)
    {
        InputAction action = map.AddAction(name, type);
        foreach (string binding in bindings)
        {
            action.AddBinding(binding);
        }
    }

    public static void SelectGameObject(GameObject gameObject)
    {
        EventSystem eventSystem = EventSystem.current;
        // alreadySelecting is true during an ongoing selection change; selecting then is skipped.
        if (eventSystem == null || eventSystem.alreadySelecting)
        {
            return;
        }
        eventSystem.SetSelectedGameObject(gameObject);
    }

    public static void DeselectCurrentGameObject() => SelectGameObject(null);

    /// <summary>
    /// Positive y is scroll up, negative is down, zero means no scroll this frame.
    /// </summary>
    public static bool HasScrolledUpThisFrame() => FindAction("UI/ScrollWheel").ReadValue<Vector2>().y > 0f;

    public static bool HasScrolledDownThisFrame() => FindAction("UI/ScrollWheel").ReadValue<Vector2>().y < 0f;

    /// <summary>
    /// The 0.5 threshold lets a diagonal push count for both axes: at 45° each axis reads about
    /// 0.71.
    /// </summary>
    public static bool WasUpDirectionPressedThisFrame() => DirectionPressedThisFrame().y > 0.5f;

    public static bool WasDownDirectionPressedThisFrame() => DirectionPressedThisFrame().y < -0.5f;

    public static bool WasLeftDirectionPressedThisFrame() => DirectionPressedThisFrame().x < -0.5f;

    public static bool WasRightDirectionPressedThisFrame() => DirectionPressedThisFrame().x > 0.5f;

    /// <summary>
    /// The move vector is read only on a frame the action reports a press; on other frames the
    /// direction is zero.
    /// </summary>
    private static Vector2 DirectionPressedThisFrame() => MoveAction.WasPressedThisFrame() ? MoveAction.ReadValue<Vector2>() : Vector2.zero;

    // Where the cursor is: the mouse, or else the selected UI element (the last one when nothing is selected)
    public static Vector2 GetVirtualCursorPosition()
    {
        if (Instance.IsUsingMouse)
        {
            return Instance.MousePosition;
        }
        GameObject selected = Instance.CurrentSelectedUIElement;
        if (selected != null)
        {
            Instance.lastVirtualCursorPosition = selected.transform.position;
        }
        return Instance.lastVirtualCursorPosition;
    }

    public static bool IsUiElementsUnderMouse(GameObject gameObject)
    {
        Vector2 mousePosition = FindAction("UI/Point").ReadValue<Vector2>();
        // True if any raycast-target Graphic on the object or its children contains the mouse
        // point; inactive graphics fail Contains.
        return gameObject.GetComponentsInChildren<Graphic>().Any(graphic => graphic.raycastTarget && Contains(graphic, mousePosition));
    }

    // Whether a raycast target on a canvas above the selectable's (not its own, nor the ignored ones) covers its centre
    public static bool IsSelectableObstructed(Selectable selectable, bool selectablesOnly, List<GameObject> obstructersThatDontCount)
    {
        // A selectable without a RectTransform counts as unobstructed.
        RectTransform rect = selectable.transform as RectTransform;
        if (rect == null)
        {
            return false;
        }
        Canvas canvas = selectable.GetComponentInParent<Canvas>();
        Vector3[] corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        // Corners 0 and 2 are bottom-left and top-right, so their mean is the centre; a null
        // camera is what an overlay canvas uses.
        Vector2 centre = RectTransformUtility.WorldToScreenPoint(canvas != null ? canvas.worldCamera : null, (corners[0] + corners[2]) / 2f);
        // A selectable with no canvas is treated as sorting order 0.
        int sortingOrder = canvas != null ? canvas.sortingOrder : 0;
        // Scans every Graphic found in the scene, so the cost grows with the amount of UI.
        foreach (Graphic graphic in FindObjectsByType<Graphic>(FindObjectsSortMode.None))
        {
            Canvas graphicCanvas = graphic.GetComponentInParent<Canvas>();
            // Skipped: inactive or non-raycast graphics, those without a canvas or on a canvas not
            // strictly above (an equal order never obstructs), those inside the selectable or an
            // ignored object, and, with selectablesOnly, those under no Selectable.
            if (!graphic.isActiveAndEnabled || !graphic.raycastTarget || graphicCanvas == null || graphicCanvas.sortingOrder <= sortingOrder
                || IsInside(graphic.transform, selectable.transform)
                || (obstructersThatDontCount != null && obstructersThatDontCount.Any(o => o != null && IsInside(graphic.transform, o.transform)))
                || (selectablesOnly && graphic.GetComponentInParent<Selectable>() == null))
            {
                continue;
            }
            if (Contains(graphic, centre))
            {
                return true;
            }
        }
        return false;
    }

    private static bool Contains(Graphic graphic, Vector2 screenPoint)
    {
        Canvas canvas = graphic.GetComponentInParent<Canvas>();
        return graphic.isActiveAndEnabled && graphic.rectTransform != null
            && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, screenPoint, canvas != null ? canvas.worldCamera : null);
    }

    /// <summary>
    /// Walks up the parents from child; a transform counts as inside itself.
    /// </summary>
    private static bool IsInside(Transform child, Transform parent)
    {
        for (Transform t = child; t != null; t = t.parent)
        {
            if (t == parent)
            {
                return true;
            }
        }
        return false;
    }
}
