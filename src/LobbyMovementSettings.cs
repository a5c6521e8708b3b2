using System;

/// <summary>
/// How the lobby's scrolling feels: the deceleration for slow and fast moves, and the speeds
/// under which a drop still counts as a tap and over which a press is not one.
/// </summary>
[Serializable]
public class LobbyMovementSettings
{
    public float _thresholdSpeedForDecelerationRateChange = 200f;
    public float _decelerationRateWhenMovingSlow = 0.05f;
    public float _normalDecelerationRate = 0.135f;
    public float _thresholdForLowSpeedClicks = 20f;
    public float _thresholdForHighSpeedClicks = 500f;
}
