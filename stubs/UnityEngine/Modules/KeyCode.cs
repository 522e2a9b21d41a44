// Stand-in for UnityEngine.KeyCode: the key codes with Unity's numeric values, not Unity's code.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha5 = 53, Alpha9 = 57,
        A = 97, D = 100, I = 105, K = 107, N = 110, R = 114, S, T, U, W = 119, Z = 122,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2,
        Mouse0 = 323, Mouse1
    }
}
