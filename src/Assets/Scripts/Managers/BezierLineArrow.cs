/*
 * Draws a curved targeting arrow from this object's RectTransform to the cursor, using a
 * LineRenderer sampled along a cubic Bezier curve, and places an arrow head and an optional text
 * label at its tip. Initialize runs once, lazily from Start, OnEnable or any public entry point.
 * Each frame, Update reads the virtual cursor (or fakeMouseToWorldPosition when that is enabled)
 * and eases the tip toward it when the mouse is not in use. UpdateLineRenderer then rebuilds the
 * curve and moves the head and text after it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BezierLineArrow : MonoBehaviour
{
    public float startWitdh = 2f;
    public float endWitdh = 2f;
    public GameObject arrowHeadPrefab;
    public GameObject textPanel;
    public float textBoxYOffset = 12f;
    public float lerpSpeed = 10f;

    private List<Vector2> controlPoints = new();
    /// <summary>
    /// The inner control points are component-wise multiples of the origin-to-tip vector. With the
    /// origin at (0,0) and the tip at (100,100), point 1 is (-30,80) and point 2 is (10,140), which
    /// bends the curve.
    /// </summary>
    private readonly List<Vector2> controlPointsFactor = new() { new(-0.3f, 0.8f), new(0.1f, 1.4f) };
    private RectTransform origin;
    private LineRenderer lineRenderer;

    public int arrowNodeNum;
    public float scaleFactor;

    private GameObject arrowHead;

    public bool useFakeMousePosition;
    public Vector2 fakeMouseToWorldPosition;

    private bool initialized;

    private void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        if (initialized)
        {
            return;
        }

        origin = GetComponent<RectTransform>();
        lineRenderer = GetComponent<LineRenderer>();
        // Uses one more position than arrowNodeNum, giving arrowNodeNum segments. arrowNodeNum
        // must be at least 1, because sampling divides by positionCount - 1 and the head reads the
        // last two positions.
        lineRenderer.positionCount = arrowNodeNum + 1;
        lineRenderer.startWidth = startWitdh;
        lineRenderer.endWidth = endWitdh;
        // The referenced object is used and moved directly; it is not instantiated.
        arrowHead = arrowHeadPrefab;
        arrowHead.SetActive(true);
        // Creates four slots for the cubic curve's control points, and UpdateLineRenderer
        // overwrites all of them on every call.
        for (int i = 0; i < 4; i++)
        {
            controlPoints.Add(Vector2.zero);
        }

        initialized = true;
    }

    Vector2 lastCursorPos = Vector2.zero;

    private void OnEnable()
    {
        // Draws straight to the cursor without easing.
        UpdateLineBasedOnMousePosition(true);
        // Then redraws with the tip at the origin, collapsing the line. Later Updates move it out,
        // instantly with a mouse and eased otherwise.
        ResetArrowHeadPosition();
    }

    private void Update()
    {
        UpdateLineBasedOnMousePosition();
    }

    public void ResetArrowHeadPosition()
    {
        Initialize();
        UpdateLineRenderer(origin.position);
    }

    public void SetText(string text)
    {
        textPanel.GetComponentInChildren<TextMeshProUGUI>().text = text;
        // An empty string hides the panel. The layout rebuild resizes the panel to the new text
        // within the same frame.
        textPanel.SetActive(text != "");
        LayoutRebuilder.ForceRebuildLayoutImmediate(textPanel.GetComponent<RectTransform>());
    }

    public void UpdateLineBasedOnMousePosition(bool ignoreLerp = false)
    {
        if (!initialized)
        {
            Initialize();
        }

        Vector2 targetCursorPos = InputManager.GetVirtualCursorPosition();
        if (useFakeMousePosition)
        {
            targetCursorPos = fakeMouseToWorldPosition;
        }

        // Each frame the tip covers Time.deltaTime * lerpSpeed of the remaining distance. At 60
        // fps with lerpSpeed 10, that is about 0.17 of the gap.
        Vector2 arrowPos = Vector2.Lerp(arrowHead.transform.position, targetCursorPos, Time.deltaTime * lerpSpeed);
        // With mouse input, or when ignoreLerp is set, the tip sits exactly on the cursor; only
        // other input is eased.
        if (ignoreLerp || InputManager.Instance.IsUsingMouse)
        {
            arrowPos = targetCursorPos;
        }

        UpdateLineRenderer(arrowPos);
        lastCursorPos = targetCursorPos;
    }

    private void UpdateLineRenderer(Vector2 endPosition)
    {
        // The endpoints are the origin and the tip, and the inner points are scaled offsets along
        // the vector between them. The curve's shape therefore scales and rotates with that
        // vector.
        controlPoints[0] = new Vector2(origin.position.x, origin.position.y);
        controlPoints[3] = endPosition;
        controlPoints[1] = controlPoints[0] + ((controlPoints[3] - controlPoints[0]) * controlPointsFactor[0]);
        controlPoints[2] = controlPoints[0] + ((controlPoints[3] - controlPoints[0]) * controlPointsFactor[1]);

        for (int i = 0; i < lineRenderer.positionCount; i++)
        {
            // Computes t as log2(i/(n-1) + 1), which still runs from 0 to 1 but samples more
            // densely near the tip. With 5 points, t is 0, 0.32, 0.58, 0.81 and 1.
            var t = Mathf.Log(((1f * i) / (lineRenderer.positionCount - 1)) + 1, 2);
            Vector3 pointOnBezierCurve = Mathf.Pow(1 - t, 3) * controlPoints[0] +
                                        3 * Mathf.Pow(1 - t, 2) * t * controlPoints[1] +
                                        3 * (1 - t) * Mathf.Pow(t, 2) * controlPoints[2] +
                                        Mathf.Pow(t, 3) * controlPoints[3];

            pointOnBezierCurve.z = arrowHead.transform.position.z;

            lineRenderer.SetPosition(i, pointOnBezierCurve);
            // Reduces the width by 3% of scaleFactor for each index before the last. With 11
            // positions, index 0 gives 0.7 * scaleFactor and index 10 gives scaleFactor.
            var lineScale = scaleFactor * (1 - (0.03f * (lineRenderer.positionCount - 1 - i)));
            lineRenderer.widthCurve = new AnimationCurve(new Keyframe(0f, lineScale), new Keyframe(1f, lineScale));
        }

        // Must run after the positions are set, since the head and the text read the line's final
        // points.
        UpdateArrowHeadPosition();
        UpdateTextBoxPosition();
    }

    private void UpdateArrowHeadPosition()
    {
        arrowHead.transform.position = lineRenderer.GetPosition(lineRenderer.positionCount - 1);
        // Zeroes the local z so the head lies on its parent's plane after being placed in world
        // space.
        arrowHead.transform.localPosition = new Vector3(arrowHead.transform.localPosition.x, arrowHead.transform.localPosition.y, 0);
        // Turns the head along the last segment, with the angle measured from straight up.
        arrowHead.transform.rotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(Vector2.up,
            lineRenderer.GetPosition(lineRenderer.positionCount - 1) - lineRenderer.GetPosition(lineRenderer.positionCount - 2)));
    }

    private void UpdateTextBoxPosition()
    {
        var textPos = arrowHead.transform.position;
        textPos.y += textBoxYOffset;
        textPanel.transform.position = textPos;
    }
}
