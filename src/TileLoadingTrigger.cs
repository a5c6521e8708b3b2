using UnityEngine;

/// <summary>
/// A band across the lobby (centred on this object, _width wide) that loads the art of the tiles
/// inside it. The lobby's main trigger loads them at once, keeps the centred tile and, unless
/// _onlyLoadTiles, clears tiles that leave it; the secondary trigger queues its tiles for the
/// lobby's slower loading. In the infinite lobby the main trigger also wraps the tiles around.
/// </summary>
public class TileLoadingTrigger : MonoBehaviour
{
    public float _width = 1024f;
    public bool _onlyLoadTiles;
    public bool _triggerInfiniteScroll;

    /// <summary>
    /// Set when the trigger (re)starts: its next check counts the tiles inside it as the lobby's
    /// initial tiles.
    /// </summary>
    public bool _active = true;

    public void SetWidth(float width)
    {
        _width = width;
    }

    private void Update()
    {
        UILobby lobby = UILobby.instance;
        if (lobby == null || !lobby._loaded || lobby._tiles == null)
        {
            return;
        }

        bool main = lobby._loadingTrigger == this;
        float center = transform.position.x;
        float half = _width * 0.5f;
        float middle = Brain.GetMiddleScreenPosition().x;
        float nearest = float.MaxValue;
        int inside = 0;

        for (int i = 0; i < lobby._tiles.Count; ++i)
        {
            UITileNew tile = lobby._tiles[i];
            if (tile == null)
            {
                continue;
            }

            float x = tile._t.position.x;
            if (main && !tile._isPromo && Mathf.Abs(x - middle) < nearest)
            {
                nearest = Mathf.Abs(x - middle);
                lobby._currentCenteredTheme = i;
            }

            if (Mathf.Abs(x - center) <= half)
            {
                if (!tile._isPromo)
                {
                    inside++;
                }

                if (tile.IsCleared)
                {
                    if (main)
                    {
                        tile.SetThemeTileArt();
                    }
                    else
                    {
                        tile._addToQueue = true;
                    }
                }
            }
            else if (!_onlyLoadTiles && !tile.IsCleared)
            {
                tile.ClearTile();
            }
        }

        if (_active)
        {
            _active = false;
            if (main)
            {
                lobby._initialTilesInLoadingTrigger = inside;
            }
        }

        if (main && _triggerInfiniteScroll)
        {
            Wrap(lobby, center, half);
        }
    }

    /// <summary>
    /// Moves the tile at one end of the grid to the other end before the band reaches an end.
    /// </summary>
    private void Wrap(UILobby lobby, float center, float half)
    {
        Transform grid = lobby._tilesGrid.transform;
        if (lobby._tiles.Count < 3)
        {
            return;
        }

        Transform first = grid.GetChild(0);
        Transform last = grid.GetChild(lobby._tiles.Count - 1);
        if (last.position.x < center + half)
        {
            lobby.MoveFirstOrLastSiblingToOtherEnd(true);
        }
        else if (first.position.x > center - half)
        {
            lobby.MoveFirstOrLastSiblingToOtherEnd(false);
        }
    }
}
