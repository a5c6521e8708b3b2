using System;
using UnityEngine;

/// <summary>
/// How this game's lobby is laid out and moves: the grid of cards for phones and tablets, the
/// scroll feel, the turns in which cards animate, and where tags and stars sit on a card.
/// </summary>
[Serializable]
public class LobbyConfig
{
    public GameObject _tagsProvider;

    [Header("Grid")]
    public bool _useCustomCellSize;
    public Vector2 _customCellSize;
    public int _itemsPerColumn = 1;
    public Vector2 _spacing;
    public bool _useCustomSpacingTablet;
    public Vector2 _spacingTablet;
    public bool _useCustomPadding;
    public RectOffset _customPadding;

    [Header("Phone")]
    public bool _useYPos;
    public float _yPos;
    public bool _useHeight;
    public float _height;
    public bool _useCustomScale;
    public Vector3 _customScale = Vector3.one;
    public LobbyMovementSettings _lobbyMovementSettingsPhone;
    public Vector2 _animationTriggerPhonePosition;
    public float _animationTriggerPhoneWidth;
    public int _cardsPerAnimationRotation = 1;

    [Header("Tablet")]
    public bool _useTabletYPos;
    public float _tabletYPos;
    public bool _useTabletHeight;
    public float _tabletHeight;
    public bool _useCustomScaleTablet;
    public Vector3 _customScaleTablet = Vector3.one;
    public LobbyMovementSettings _lobbyMovementSettingsTablet;
    public Vector2 _animationTriggerTabletPosition;
    public float _animationTriggerTabletWidth;
    public int _cardsPerAnimationTabletRotation = 1;

    [Header("Cards")]
    public bool _animatedCards;
    public bool _disableCardsAnimationRotations;
    public float _cardAnimationTime;
    public int _cardAnimationLoopNumber = 1;
    public bool _hasPromo;
    public Vector3 _tagPos;
    public Vector3 _secondaryTagPos;
    public Vector3 _masteryStarsPos;

    /// <summary>
    /// The Resources path of a machine's lobby card.
    /// </summary>
    public string GetLobbyCardResourceName(string themeId)
    {
        return "lobbycard-" + themeId.ToLower();
    }
}
