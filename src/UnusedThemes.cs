/*
 * Holds an inspector-assigned array of lobby theme configurations.
 */
using UnityEngine;

public class UnusedThemes: MonoBehaviour
{
	// Variables
	public SlotMachineLobbyConfig[]	_themes;
}
