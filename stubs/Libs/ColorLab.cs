// Stand-in for css.ColorLab: colour interpolation in CIE Lab space (sRGB -> XYZ (D65) -> Lab and back,
// clamped to the sRGB range).
using System;
using UnityEngine;

namespace css.ColorLab
{
    public static class ColorLab
    {
        public enum LerpMode { Lab }

        public static Color Lerp(Color a, Color b, float t, LerpMode mode)
        {
            double[] p = ToLab(a), q = ToLab(b);
            double l = p[0] + (q[0] - p[0]) * t, la = p[1] + (q[1] - p[1]) * t, lb = p[2] + (q[2] - p[2]) * t;
            double fy = (l + 16) / 116, x = 0.95047 * FInv(fy + la / 500), y = FInv(fy), z = 1.08883 * FInv(fy - lb / 200);
            return new Color(
                Gamma(3.2404542 * x - 1.5371385 * y - 0.4985314 * z),
                Gamma(-0.9692660 * x + 1.8760108 * y + 0.0415560 * z),
                Gamma(0.0556434 * x - 0.2040259 * y + 1.0572252 * z),
                a.a + (b.a - a.a) * t);
        }

        static double[] ToLab(Color c)
        {
            double r = Linear(c.r), g = Linear(c.g), b = Linear(c.b);
            double fx = F((0.4124564 * r + 0.3575761 * g + 0.1804375 * b) / 0.95047);
            double fy = F(0.2126729 * r + 0.7151522 * g + 0.0721750 * b);
            double fz = F((0.0193339 * r + 0.1191920 * g + 0.9503041 * b) / 1.08883);
            return new[] { 116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz) };
        }

        const double D = 6.0 / 29;
        static double F(double t) { return t > D * D * D ? Math.Cbrt(t) : t / (3 * D * D) + 4.0 / 29; }
        static double FInv(double t) { return t > D ? t * t * t : 3 * D * D * (t - 4.0 / 29); }
        static double Linear(double c) { return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4); }
        static float Gamma(double c) { return (float)Math.Clamp(c <= 0.0031308 ? 12.92 * c : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055, 0, 1); }
    }
}
