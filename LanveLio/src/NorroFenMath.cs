/*
 * Small vector and float helpers. NormalizeSafe leaves a zero-length vector unchanged instead of
 * dividing by zero; the ref overload changes the caller's vector, while the other works on its
 * by-value copy and returns it. Max and Min pick from three floats, and ResetNanValues sets only
 * NaN components to zero, leaving infinities as they are.
 */
using System;
using Microsoft.Xna.Framework;

namespace LanveLio
{
	public static class NorroFenMath
	{
	
	 	public const float Epsilon = 0.000001f;
	
		public static void NormalizeSafe(ref Vector3 vec)
        {
            float lengthsquared = (vec.X * vec.X) + (vec.Y * vec.Y) + (vec.Z * vec.Z);
            // A length so small that its square underflows to zero, such as components near 1e-25,
            // is also left unchanged.
            if (lengthsquared != 0.0f)
            {
                float inverseLength = 1.0f / (float)Math.Sqrt(lengthsquared);
                vec.X *= inverseLength;
                vec.Y *= inverseLength;
                vec.Z *= inverseLength;
            }
        }

		public static Vector3 NormalizeSafe(Vector3 vec)
        {
            float lengthsquared = (vec.X * vec.X) + (vec.Y * vec.Y) + (vec.Z * vec.Z);
            if (lengthsquared != 0.0f)
            {
                float inverseLength = 1.0f / (float)Math.Sqrt(lengthsquared);
                vec.X *= inverseLength;
                vec.Y *= inverseLength;
                vec.Z *= inverseLength;
            }
			return vec;
        }
	
		public static float Max(float a,float b, float c)
		{
			float f = (a > b ? a : b);
    		return (f > c ? f : c);
		}
		
		public static float Min(float a,float b, float c)
		{
			float f = (a < b ? a : b);
    		return (f < c ? f : c);
		}

		public static void ResetNanValues(ref Vector3 vec)
        {
            if (float.IsNaN(vec.X))
            {
                vec.X = 0.0f;
            }
            if (float.IsNaN(vec.Y))
            {
                vec.Y = 0.0f;
            }
            if (float.IsNaN(vec.Z))
            {
                vec.Z = 0.0f;
            }
        }
	}
}
