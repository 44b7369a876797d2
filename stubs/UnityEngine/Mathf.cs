// Stands in for the Unity engine's maths helpers (UnityEngine.Mathf) and random numbers (UnityEngine.Random).

namespace UnityEngine
{
	// Inside the namespace, so that System.Math wins over the game's global Math class.
	using System;

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int value) => Math.Abs(value);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Log(float f, float p) => (float)Math.Log(f, p);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Tan(float f) => (float)Math.Tan(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);

		public static float Min(float a, float b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;

		// Unity's Sign gives 1 for zero.
		public static float Sign(float f) => f >= 0f ? 1f : -1f;

		public static float Floor(float f) => (float)Math.Floor(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		// Math.Round rounds halves to even, as Unity's does.
		public static int RoundToInt(float f) => (int)Math.Round(f);

		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

		// Wraps t into [0, length).
		public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);

		// Goes 0 -> length -> 0 as t runs over 2 * length.
		public static float PingPong(float t, float length)
		{
			t = Repeat(t, length * 2f);
			return length - Abs(t - length);
		}

		public static bool Approximately(float a, float b) =>
			Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), float.Epsilon * 8f);
	}

	// Seedable: setting seed restarts the sequence, so the same seed repeats the same numbers.
	// The first sequence uses seed 0, so runs repeat.
	public static class Random
	{
		static int s_Seed;
		static System.Random s_Rng = new System.Random(0);

		public static int seed
		{
			get => s_Seed;
			set { s_Seed = value; s_Rng = new System.Random(value); }
		}

		// In [0, 1], both ends included.
		public static float value => s_Rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

		// min included, max excluded; min when the range is empty.
		public static int Range(int min, int max) => max > min ? s_Rng.Next(min, max) : min;

		// Both ends included.
		public static float Range(float min, float max) => min + (max - min) * value;
	}
}
