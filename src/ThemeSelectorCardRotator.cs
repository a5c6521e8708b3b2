/*
 * Plays one lobby card's animators and particles only during its turn. ToggleRotation follows the
 * lobby's turn index. A matching index starts the effects, adds the tile to the lobby's animating
 * tiles and times the turn. Any other index, the timer's end, rotation off or destruction ends in
 * EndTurn, which stops the effects and removes the tile. FillArrays must run first, as the arrays
 * start empty.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Added to a lobby card's animation root: the lobby animates its cards in turns, and this card's
/// animators and particles play only while the lobby's turn index is this card's _index.
/// </summary>
public class ThemeSelectorCardRotator : MonoBehaviour
{
    public int _index;
    public UITileNew tile;

    private Animator[] _animators = new Animator[0];
    private ParticleSystem[] _particles = new ParticleSystem[0];
    private bool _rotating;
    private Coroutine _turn;

    public void FillArrays(GameObject card)
    {
        _animators = card.GetComponentsInChildren<Animator>(true);
        _particles = card.GetComponentsInChildren<ParticleSystem>(true);
    }

    public void SetState(bool playing)
    {
        foreach (Animator animator in _animators)
        {
            animator.enabled = playing;
        }

        foreach (ParticleSystem particles in _particles)
        {
            if (playing)
            {
                particles.Play();
            }
            else
            {
                particles.Stop();
            }
        }
    }

    public void ToggleRotation(bool rotating)
    {
        // Repeating the same state would subscribe the handler twice or remove one never added;
        // without a lobby there is nothing to follow.
        if (rotating == _rotating || UILobby.instance == null)
        {
            return;
        }

        _rotating = rotating;
        if (rotating)
        {
            UILobby.instance.OnAnimationIndexChanged += OnAnimationIndexChanged;
            // The current index is applied at once, so a card joining mid-turn does not wait for
            // the next change.
            OnAnimationIndexChanged(UILobby.instance._currentAnimationRotationIndex);
        }
        else
        {
            UILobby.instance.OnAnimationIndexChanged -= OnAnimationIndexChanged;
            EndTurn();
        }
    }

    private void OnDestroy()
    {
        ToggleRotation(false);
    }

    private void OnAnimationIndexChanged(int index)
    {
        if (index != _index)
        {
            EndTurn();
            return;
        }

        SetState(true);
        if (!UILobby.instance._currentlyAnimatingTiles.Contains(tile))
        {
            UILobby.instance._currentlyAnimatingTiles.Add(tile);
        }

        // Restarting the timer on a repeated matching index keeps only one turn coroutine alive.
        if (_turn != null)
        {
            StopCoroutine(_turn);
        }
        // An inactive card gets no timer, so its effects stay on until another index or EndTurn.
        if (isActiveAndEnabled)
        {
            _turn = StartCoroutine(TurnCor());
        }
    }

    /// <summary>
    /// A turn lasts the card animation's time times its loops.
    /// </summary>
    private IEnumerator TurnCor()
    {
        LobbyConfig config = GameSettings.instance._lobby;
        yield return new WaitForSeconds(config._cardAnimationTime * config._cardAnimationLoopNumber);
        // Cleared first so that EndTurn does not stop the coroutine that is running it.
        _turn = null;
        EndTurn();
    }

    private void EndTurn()
    {
        if (_turn != null)
        {
            StopCoroutine(_turn);
            _turn = null;
        }

        SetState(false);
        if (UILobby.instance != null && UILobby.instance._currentlyAnimatingTiles != null)
        {
            UILobby.instance._currentlyAnimatingTiles.Remove(tile);
        }
    }
}
