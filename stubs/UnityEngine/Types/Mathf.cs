// Stand-in for UnityEngine.Mathf: plain float maths on System.MathF, not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Epsilon is always float.Epsilon here, while Unity uses the smallest normal float on
    /// platforms that flush denormals to zero.
    /// </summary>
    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs(float f) => MathF.Abs(f);
        public static int Abs(int value) => Math.Abs(value);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Max(params float[] values)
        {
            float m = values.Length > 0 ? values[0] : 0f;
            foreach (float v in values)
            {
                if (v > m)
                {
                    m = v;
                }
            }
            return m;
        }

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Log(float f, float p) => MathF.Log(f, p);
        public static float Round(float f) => MathF.Round(f);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        public static bool Approximately(float a, float b) => MathF.Abs(b - a) < MathF.Max(1E-06f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), Epsilon * 8f);
    }
}
