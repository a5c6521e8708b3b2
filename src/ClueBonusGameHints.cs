/*
 * Shows configured hint texts when the bonus game starts or a chest is picked. Awake subscribes to
 * the ClueBonusGame on the same object. Each handler walks _params, keeps the entries for its own
 * event, and sends their text to either the top bar hint or the middle text box.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClueBonusGameHints : MonoBehaviour
{
    private ClueBonusGame _game;

    /// <summary>
    /// Entries are matched only on gameEvent; prizeType, counter and arg1 are copied but play no
    /// part in matching here.
    /// </summary>
    public List<EventParams> _params = new List<EventParams>();

    void Awake()
    {
        _game = GetComponent<ClueBonusGame>();
        // Without the game on this object nothing is subscribed, and no hint ever shows.
        if (_game == null)
        {
            Debug.LogError("Game not found.");
            return;
        }

        _game.OnChestPick += OnChestPick;
        _game.OnStart += OnStart;
    }

    public void OnChestPick(ClueBonusGame game, ProgressivePickChest chest, ClueBonusGameModel.Prize prize)
    {
        foreach (var param in _params)
        {
            // Every OnPick entry is shown on every pick, whatever prize was revealed. For the hint
            // box, the last such entry in the list is the text left showing.
            if (param.gameEvent != GameEvent.OnPick)
                continue;

            ShowHint(param.CloneWithText(param.text));
        }
    }

    public void OnStart(ClueBonusGame game)
    {
        foreach (var param in _params)
        {
            if (param.gameEvent != GameEvent.OnStart)
                continue;

            ShowHint(param.CloneWithText(param.text));
        }
    }

    private void ShowHint(EventParams param)
    {
        var hintItem = param.text;

        if (param.animatedTextBox == AnimatedTextBox.Hint)
        {
            _game.SetHintText(hintItem);
        }
        else if (param.animatedTextBox == AnimatedTextBox.Middle)
        {
            _game.ShowMiddleText(hintItem);
        }
    }

    public enum AnimatedTextBox
    {
        Hint,
        Middle,
    }

    public enum GameEvent
    {
        OnStart,
        OnPick,
    }

    [Serializable]
    public class EventParams
    {
        public GameEvent gameEvent;

        public ClueBonusGameModel.Prize prizeType;
        public int counter;
        public int arg1;

        public string text;
        public AnimatedTextBox animatedTextBox;

        /// <summary>
        /// Copies every field but replaces text with the given value.
        /// </summary>
        public EventParams CloneWithText(string text)
        {
            return new EventParams()
            {
                gameEvent = gameEvent,
                prizeType = prizeType,
                counter = counter,
                arg1 = arg1,
                text = text,
                animatedTextBox = animatedTextBox,
            };
        }
    }

}
