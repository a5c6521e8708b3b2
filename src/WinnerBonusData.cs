/*
 * Sequentially laid-out bonus record holding a goal, a reward and a spin count.
 */
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential)]
public struct WinnerBonusData
{
    public double goal;
    public double reward;
    public int spins;
}
