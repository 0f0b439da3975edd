/*
 * Interface for comparable events, each exposing float X and Y.
 */
using System;
using UnityEngine;

namespace VoronoiLib.Structures
{
	interface FortuneEvent : IComparable<FortuneEvent>
	{
		float X { get; }
		
		float Y { get; }
	}
}
