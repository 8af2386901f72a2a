/*
 * Maps a value linearly from [from1,to1] to [from2,to2]; for example, 5 in 0..10 maps to 150 in
 * 100..200.
 */
using UnityEngine;

public static class ExtensionMethods
{
	
	public static float Remap (this float value, float from1, float to1, float from2, float to2)
	{
		return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
	}
	
}
