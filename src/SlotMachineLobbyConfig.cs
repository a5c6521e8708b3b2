using System;

/// <summary>
/// A machine as the lobby lists it: its id and name, whether its card and its machine come as
/// downloads, its tags, and whether it stays out of progressive jackpots.
/// </summary>
[Serializable]
public class SlotMachineLobbyConfig
{
    public string _id;
    public string _name;
    public bool _DlLobby;
    public bool _DlSlot;
    public bool _forceNoJackpot;
    public ThemeSelectorTags.TagType _TagType;
    public ThemeSelectorTags.TagType _SecondaryTagType;
}
