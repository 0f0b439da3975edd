using System;

namespace VoronoiLib
{
	/// <summary>
	/// Float helpers for Fortune's sweep. Values closer than Epsilon count as equal.
	/// </summary>
	public static class ParabolaMath
	{
		private const float Epsilon = 1e-5f;

		public static bool ApproxEqual(float value1, float value2)
		{
			return Math.Abs(value1 - value2) <= Epsilon;
		}
	}
}
