/*
 * Moves and zooms a UI camera pointer so the view follows the virtual cursor or a focused card. A
 * timer samples the cursor and target zoom every 0.1 s, but only while no attack selection, other
 * menu or card selection menu is active; otherwise the last samples are kept. Each frame, Update
 * eases the pointer toward the negated destination and its scale toward the zoom, so motion is
 * smoothed rather than snapped. The destination combines the scaled cursor, an input-mode offset,
 * a Y clamp or lock, and mode-dependent offsets; Awake sets the single Instance.
 */
using UnityEngine;

namespace DisplayScripts {
    public class DynamicCamera : MonoBehaviour
    {
        public static DynamicCamera Instance { get; private set; }

        public static bool BlockCameraMovement = true;

        public Vector2 followFactor = Vector3.one;
        [SerializeField] Vector2 blockedCameraFollowFactor = Vector3.one;
        public float followSpeed = 5f;
        public float turnProgressZoomScale = 0.9f;
        public float turnProgressYOffset = -100f;
        public Vector2 generalPositionOffset;

        Vector3 virtualCursorPosition;

        [SerializeField] float maxY;
        [SerializeField] float minY;
    
        [SerializeField] Vector2 nonMouseSelectPosOffsetUp;
        [SerializeField] Vector2 nonMouseSelectPosOffsetDown;
    
        [SerializeField] RectTransform camPointer;
        [SerializeField] CardSelectionMenu cardSelectionMenu;
        RectTransform focusedCard;
        public Vector3 CameraLocalPosition => camPointer.localPosition;
        Vector3 zoomScaleVector = Vector3.one;

        public bool IsCardFocused => focusedCard != null;

        bool IsTurnInProgres => BoardDisplayManager.Instance.CurrentDisplayMode == BoardDisplayManager.DisplayMode.TurnProgress;
    
        void Awake()
        {
            Instance = this;
        }
    
        // Start is called before the first frame update
        void Start()
        {
            InvokeRepeating(nameof(RefreshVirtualCursorPosition), 0, 0.1f);
        }

        // Update is called once per frame
        void Update()
        {
            // Negated so the pointer moves opposite to the target. The 0.1 unit threshold stops
            // endless tiny lerps, and with followSpeed 5 at 60 fps about 8% of the gap closes per
            // frame.
            var destination = -GetLocalDestination();
            if (Vector2.Distance(destination, camPointer.localPosition) > 0.1f) {
                camPointer.localPosition = Vector3.Lerp(camPointer.localPosition, destination, Time.deltaTime * followSpeed);
            }
            // Forces z back to 0 so depth never drifts.
            camPointer.localPosition = new Vector3(camPointer.localPosition.x, camPointer.localPosition.y, 0);
            camPointer.localScale = Vector3.Lerp(camPointer.localScale, zoomScaleVector, Time.deltaTime * followSpeed);
        }

        /// <summary>
        /// The blocked factor applies only while the flag is set and the mouse is in use; other
        /// input always uses the normal follow factor.
        /// </summary>
        public static bool ShouldBlockCameraMovement() => BlockCameraMovement && InputManager.Instance.IsUsingMouse;

        void RefreshVirtualCursorPosition() {
            if (!ShouldRefreshCamera()) {
                return;
            }
            virtualCursorPosition = InputManager.GetVirtualCursorPosition();
            zoomScaleVector = Vector3.one * GetZoomFactor();
        }

        bool ShouldRefreshCamera() {
            if (!enabled) {
                return false;
            }
            if (BoardDisplayManager.Instance.IsSelectingAttacks) {
                return false;
            }
            if (BoardDisplayManager.Instance.CurrentDisplayMode == BoardDisplayManager.DisplayMode.OtherMenu) {
                return false;
            }
            if (cardSelectionMenu.IsMenuOpen) {
                return false;
            }
            return true;
        }

        public void FocusOnCreature(CreatureInstance creature)
        {
            var rt = BoardDisplayManager.Instance.GetCardRectTransform(creature);
            focusedCard = rt;
        }

        public void UnfocusCard()
        {
            focusedCard = null;
        }

        Vector3 GetFollowFactor() => ShouldBlockCameraMovement() ? blockedCameraFollowFactor : followFactor;

        Vector3 GetLocalDestination()
        {
            var followStart = new Vector3(virtualCursorPosition.x * GetFollowFactor().x, virtualCursorPosition.y * GetFollowFactor().y, 0);
            // The cursor is scaled per axis, then converted into the pointer's parent space so it
            // is comparable with camPointer.localPosition.
            Vector3 localDestination = camPointer.parent.InverseTransformPoint(followStart);
            if (!InputManager.Instance.IsUsingMouse) {
                // For non-mouse input, the offset side depends on whether the target lies below or
                // above the parent's origin.
                var offset = localDestination.y < 0 ? nonMouseSelectPosOffsetDown : nonMouseSelectPosOffsetUp;
                localDestination += new Vector3(offset.x + offset.x, offset.y + nonMouseSelectPosOffsetDown.y, 0);
            }

            if (IgnoreYMovement()) {
                localDestination.y = 0;
            } else {
                // With minY -50 and maxY 50, a y of 80 becomes 50.
                localDestination.y = Mathf.Clamp(localDestination.y, minY, maxY);
            }

            localDestination += GetLocalPositionOffset();
            return localDestination;
        }

        Vector3 GetLocalPositionOffset() {
            Vector3 positionOffset = generalPositionOffset;
            if (IsTurnInProgres) {
                positionOffset.y += turnProgressYOffset;
            }
            if (focusedCard != null) {
                // A focused card replaces the general and turn-progress offsets entirely, using
                // the card's position in the pointer's parent space.
                positionOffset = camPointer.parent.InverseTransformPoint(focusedCard.position);
                positionOffset.z = 0;
            }
            return positionOffset;
        }

        bool IgnoreYMovement()
        {
            if (InventoryDisplayManager.IsAnyInventoryDisplayed || IsTurnInProgres || TamedCreatureDisplay.Instance.IsMenuOpen || BattleTutorialManager.Instance.IsTutorialActive || RightClickPanel.Instance.IsMenuOpen) {
                return true;
            }
            if (focusedCard != null) {
                return true;
            }
            return false;
        }

        float GetZoomFactor() {
            // Turn progress is checked first, so it outranks a focused card's 1.4 zoom.
            if (IsTurnInProgres) {
                return turnProgressZoomScale;
            }
            if (focusedCard != null) {
                return 1.4f;
            }
            return 1;
        }
    }
}
