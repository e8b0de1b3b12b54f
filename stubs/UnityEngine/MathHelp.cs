// Stand-in for the Unity engine: the math the engine's own parts need beside the public types.
using System;

namespace UnityEngine
{
    internal static class MathHelp
    {
        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0f) return q;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        /// <summary>Euler angles in degrees (Unity's Z, X, Y order), each in 0..360.</summary>
        public static Vector3 ToEuler(Quaternion q)
        {
            double sinx = 2.0 * (q.w * q.x - q.y * q.z);
            double x = Math.Abs(sinx) >= 1.0 ? Math.Sign(sinx) * Math.PI / 2 : Math.Asin(sinx);
            double y = Math.Atan2(2.0 * (q.w * q.y + q.x * q.z), 1.0 - 2.0 * (q.x * q.x + q.y * q.y));
            double z = Math.Atan2(2.0 * (q.w * q.z + q.x * q.y), 1.0 - 2.0 * (q.x * q.x + q.z * q.z));
            return new Vector3(Wrap(x), Wrap(y), Wrap(z));
        }

        static float Wrap(double radians)
        {
            double d = radians * 180.0 / Math.PI;
            d %= 360.0;
            if (d < 0) d += 360.0;
            return (float)d;
        }
    }
}
