using System;
using UnityEngine;

/// <summary>
/// The tags a lobby card can wear (coming soon, hot, new, what unlocks it) and the art of one.
/// </summary>
public class ThemeSelectorTags
{
    public enum TagType
    {
        None,
        ComingSoon,
        Hot,
        New,
        UnlockLevel,
        NeedsMoreKeys,
        UnlockNow
    }

    /// <summary>
    /// The tag's view, and its text when the tag has a fixed one (%LEVEL_COST% is filled in).
    /// </summary>
    [Serializable]
    public class ThemeSelectorTagArt
    {
        public TagType _type;
        public Transform _tagPrefab;
        public string _text;
    }
}
