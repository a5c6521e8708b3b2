using System;

/// <summary>
/// A big win as kept in the player's log: how much, on which machine, how big and when.
/// </summary>
public class WinNotif
{
    public ulong amount;
    public string themeName;
    public WinNotification.NotifType type;
    public DateTime time;
}
