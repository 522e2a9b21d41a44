/*
 * Shakes the RectTransform this component sits on with DOTween, using one of three serialized
 * presets, unless the static enableScreenShake switch is off. Start sets the static Instance and
 * caches the transform, so ShakeCamera must not run before Start. In the editor, keys 1, 2 and 3
 * trigger the small, medium and big presets.
 */
using DG.Tweening;
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    /// <summary>
    /// Static, so turning it off stops shakes from every instance. It is checked on each
    /// ShakeCamera call.
    /// </summary>
    public static bool enableScreenShake = true;
    private RectTransform cameraRectTransform;

    [System.Serializable]
    public class ShakeData
    {
        public float duration = 0.5f;
        public float strength = 10f;
        public int vibrato = 10;
        public float randomness = 90;
        public ShakeRandomnessMode randomnessMode;

        public ShakeData(float duration, float strength, int vibrato, float randomness, ShakeRandomnessMode randomnessMode)
        {
            this.duration = duration;
            this.strength = strength;
            this.vibrato = vibrato;
            this.randomness = randomness;
            this.randomnessMode = randomnessMode;
        }

        /// <summary>
        /// Lets code and the serializer create an instance that holds the default values above.
        /// </summary>
        public ShakeData()
        {
            
        }
    }

    [SerializeField]
    public ShakeData smallShake;
    [SerializeField]
    public ShakeData mediumShake;
    [SerializeField]
    public ShakeData bigShake;

    public static CameraShaker Instance { get; private set; }

    void Start()
    {
        Instance = this;
        cameraRectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        // The debug keys respond only inside the editor; built players skip this block.
        if (Application.isEditor)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                SmallShake();
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                ShakeCamera(mediumShake);
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                ShakeCamera(bigShake);
            }
        }
    }

    public void SmallShake()
    {
        ShakeCamera(smallShake);
    }

    public void MediumShake()
    {
        ShakeCamera(mediumShake);
    }

    public void BigShake()
    {
        ShakeCamera(bigShake);
    }

    public void ShakeCamera(ShakeData shakeData)
    {
        if (!enableScreenShake)
        {
            return;
        }
        // Passes snapping off and fadeOut on, so the shake tapers as it ends. It shakes the
        // anchored position rather than the world position.
        cameraRectTransform.DOShakeAnchorPos(
            shakeData.duration,
            shakeData.strength,
            shakeData.vibrato,
            shakeData.randomness,
            false,
            true,
            shakeData.randomnessMode
        );
    }
}
