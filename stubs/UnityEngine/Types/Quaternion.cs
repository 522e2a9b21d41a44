// Stand-in for UnityEngine.Quaternion: plain quaternion maths with Unity's Z-X-Y Euler order, not Unity's code.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion Euler(float x, float y, float z)
        {
            float h = Mathf.Deg2Rad * 0.5f;
            Quaternion qx = new Quaternion(MathF.Sin(x * h), 0f, 0f, MathF.Cos(x * h));
            Quaternion qy = new Quaternion(0f, MathF.Sin(y * h), 0f, MathF.Cos(y * h));
            Quaternion qz = new Quaternion(0f, 0f, MathF.Sin(z * h), MathF.Cos(z * h));
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public Vector3 eulerAngles
        {
            get
            {
                double r02 = 2.0 * (x * z + w * y), r22 = 1.0 - 2.0 * (x * x + y * y);
                double cosX = Math.Sqrt(r02 * r02 + r22 * r22);
                double ex = Math.Atan2(2.0 * (w * x - y * z), cosX), ey, ez;
                if (cosX > 1e-6)
                {
                    ey = Math.Atan2(r02, r22);
                    ez = Math.Atan2(2.0 * (w * z + x * y), 1.0 - 2.0 * (x * x + z * z));
                }
                else
                {
                    ey = Math.Atan2(2.0 * (w * y - x * z), 1.0 - 2.0 * (y * y + z * z));
                    ez = 0.0;
                }
                return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
            }
        }

        private static float Wrap(double radians)
        {
            float angle = (float)(radians * (180.0 / Math.PI) % 360.0);
            return angle < 0f ? angle + 360f : angle;
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        private static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + q.y * tz - q.z * ty,
                v.y + q.w * ty + q.z * tx - q.x * tz,
                v.z + q.w * tz + q.x * ty - q.y * tx);
        }

        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => x == other.x && y == other.y && z == other.z && w == other.w;
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    }
}
