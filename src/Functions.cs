/*
 * Writes a message to the Unity log tagged with a random seed number from -999999 to 999998.
 */
using UnityEngine;

public static class Functions
{
	public static void ShowLog(string _text)
	{
        Debug.Log(_text + " (Seed-" + Random.Range(-999999, 999999) + ")");
	}
}
