/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class MapNavigator : MonoBehaviour
{
}
