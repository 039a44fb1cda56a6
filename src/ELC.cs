/*
 * Holds reciprocal powers of two, from 1/256 up to 1/2, as float constants named as cell
 * fractions.
 */
using UnityEngine;

public class ELC {
	public const float CELL256 = 1f / 256;
	public const float CELL128 = 1f / 128;
	public const float CELL64 = 1f / 64;
	public const float CELL32 = 1f / 32;
	public const float CELL16 = 1f / 16;
	public const float CELL8 = 1f / 8;
	public const float CELL4 = 1f / 4;
	public const float CELL2 = 1f / 2;
}
