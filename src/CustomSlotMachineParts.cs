/*
 * Recolors named groups of text boxes and sprite renderers. ApplyColor finds a group by name and
 * sets one color on each of its members. ApplySettings forwards a stored name and color pair to
 * it. ApplyDefaults applies each default pair whose name is not excluded, so a caller can apply
 * its own settings first and let defaults cover the remaining groups.
 */
using System.Collections.Generic;
using UnityEngine;


public class CustomSlotMachineParts : MonoBehaviour
{
    [System.Serializable]
    public class ColorGroup
    {
        public string _name;
        public List<TextBoxProxy> _texts = new List<TextBoxProxy>();
        public List<SpriteRenderer> _sprites = new List<SpriteRenderer>();
    }

    [System.Serializable]
    public class GroupSettings
    {
        public string _name;
        public Color _color;
    }

    public List<ColorGroup> _groups = new List<ColorGroup>();
    public List<GroupSettings> _defaultSettings = new List<GroupSettings>();


    /// <summary>
    /// Only the first group whose name matches is recolored, because of the break; a name with no
    /// matching group changes nothing.
    /// </summary>
    public void ApplyColor(string groupName, Color color)
    {
        foreach (ColorGroup group in _groups)
        {
            if (group._name == groupName)
            {
                foreach (TextBoxProxy textbox in group._texts)
                {
                    textbox.color = color;
                }

                foreach (SpriteRenderer sprite in group._sprites)
                {
                    sprite.color = color;
                }

                break;
            }
        }
    }

    public void ApplySettings(GroupSettings settings)
    {
        ApplyColor(settings._name, settings._color);
    }

    /// <summary>
    /// The exclude list must not be null. A default whose name is listed is skipped, for example
    /// when exclude holds a name the caller has already colored.
    /// </summary>
    public void ApplyDefaults(List<string> exclude)
    {
        foreach (GroupSettings settings in _defaultSettings)
        {
            if (!exclude.Contains(settings._name))
            {
                ApplySettings(settings);
            }
        }
    }
}
