/*
 * Holds the cut, fill and nett volumes found for one cut level plus an iteration count, and checks
 * nett against their total.
 */
using System;
using System.Numerics;

namespace BravaFen.Delaunay
{
	public struct Volume
	{
		private float cutLevel;
		private float cutVolume;
		private float fillVolume;
		private float nettVolume;
		private int iterations;

		public float CutLevel { get => cutLevel; set => cutLevel = value; }

		public float CutVolume { get => cutVolume; set => cutVolume = value; }

		public float FillVolume { get => fillVolume; set => fillVolume = value; }

		public float NettVolume { get => nettVolume; set => nettVolume = value; }

		public int Iterations { get => iterations; set => iterations = value; }

		/// <summary>
		/// <see cref="https://math.stackexchange.com/questions/3200629/when-and-why-would-average-of-two-absolute-values-be-bad"/>
		/// </summary>
		internal bool IsWithinTolerance(float v = 0.1f)
		{
			// Expresses nett as a percentage of cut plus fill. For cut 500, fill 499.5 and nett
			// 0.5 this gives about 0.05, within the default 0.1. A zero total yields NaN or
			// infinity, which fails the test.
			var nett = (float)Math.Abs(100f * (NettVolume) / (CutVolume + FillVolume));
			return nett <= v;
		}
	}
}
