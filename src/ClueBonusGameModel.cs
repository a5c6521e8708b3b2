/*
 * Decides an entire bonus game when constructed. It reads optional prize multipliers and draw
 * weights from text, then draws prizes from a weighted shuffle bag, recording a Step snapshot
 * after each draw until one of four counters reaches NUM_TO_COMPLETE. It then prices the win
 * against the bet, and keeps draws made after completion in _unrevealedPrizes for display. The
 * constructor's call order matters: weights must be read before the initial step and bag are
 * built, and the steps must exist before the prize is determined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class ClueBonusGameModel
{
    public enum Prize
    {
        None,
        Wild,
        Bump,
        FirstPrize,
        SecondPrize,
        ThirdPrize,
        FourthPrize,
    }

    /// <summary>
    /// Total number of draws, covering both the steps up to completion and the leftover unrevealed
    /// prizes.
    /// </summary>
    private const int TOTAL_PRIZES_COUNT = 25;

    public const int NUM_TO_COMPLETE = 4;
    private const float BUMP_MULTIPLIER = 1.5f;

    /// <summary>
    /// The bet times the winning panel's multiplier, or 0 if no counter completed.
    /// </summary>
    public double _totalWinnings;

    public List<Step> _steps { get; private set; }
    public List<Prize> _unrevealedPrizes { get; private set; }

    private URandom.ShuffleBagCollection<Prize> _weights;
    /// <summary>
    /// Starting multiplier per panel, in panel order. The defaults apply when no config text is
    /// given.
    /// </summary>
    public List<double> INITIAL_PRIZES;
    private Dictionary<Prize, int> INITIAL_WEIGHTS;

    public ClueBonusGameModel(string weightsData)
    {
        INITIAL_PRIZES = new List<double>
        {
            40,
            20,
            10,
            5,
        };

        INITIAL_WEIGHTS = new Dictionary<Prize, int>
        {
            { Prize.Wild, 1 },
            { Prize.Bump, 2 },
            { Prize.FirstPrize, 4 },
            { Prize.SecondPrize, 4 },
            { Prize.ThirdPrize, 6 },
            { Prize.FourthPrize, 8 },
        };

        ReadWeights(weightsData);

        InitialStep();
        CreateBag();
        PlayGame();
        DeterminePrize();
    }

    private void ReadWeights(string weightsData)
    {
        // A null config keeps the defaults. Any other text clears both tables first, even if it
        // holds no valid lines.
        if (weightsData == null)
            return;

        INITIAL_WEIGHTS.Clear();
        INITIAL_PRIZES.Clear();

        var lines = weightsData.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
        var lineN = 0;
        foreach (var line in lines)
        {
            lineN++;
            if (line.StartsWith("#") || line == string.Empty)
                continue;

            var items = line.Split(HelperMethods.SPLIT_COMMA_OR_SPACE, StringSplitOptions.RemoveEmptyEntries);
            // A line such as "weights 40 20 10 5" lists the panel multipliers in order. Other
            // lines name a prize and its weight, such as "bump 2". int.Parse throws on a
            // non-numeric value.
            if (line.StartsWith("weights"))
            {
                for (int i = 1; i < items.Length; i++)
                {
                    INITIAL_PRIZES.Add(int.Parse(items[i]));
                }
            }
            else
            {
                var prize = Prize.None;
                var weight = 1;
                if (line.StartsWith("wild"))
                    prize = Prize.Wild;
                else if (line.StartsWith("bump"))
                    prize = Prize.Bump;
                else if (line.StartsWith("firstprize"))
                    prize = Prize.FirstPrize;
                else if (line.StartsWith("secondprize"))
                    prize = Prize.SecondPrize;
                else if (line.StartsWith("thirdprize"))
                    prize = Prize.ThirdPrize;
                else if (line.StartsWith("fourthprize"))
                    prize = Prize.FourthPrize;

                weight = int.Parse(items[1]);
                // Lines with an unrecognised name are parsed but dropped.
                if (prize != Prize.None)
                    INITIAL_WEIGHTS.Add(prize, weight);
            }
        }
    }

    private void InitialStep()
    {
        _steps = new List<Step>();
        var step = new Step();
        step.SetPrizes(INITIAL_PRIZES);
        _steps.Add(step);
    }

    private void CreateBag()
    {
        if (UnityEngine.Application.isPlaying)
        {
            _weights = new URandom.ShuffleBagCollection<Prize>(Brain.instance._rnd._rand);
        }
        else
        {
            // Outside play mode a time-seeded generator is used instead of the game's shared one.
            var seed = (int)DateTime.UtcNow.Ticks;
            var rnd = new UnityRandom(seed);
            _weights = new URandom.ShuffleBagCollection<Prize>(rnd._rand);
        }

        foreach (var weighInit in INITIAL_WEIGHTS)
        {
            _weights.Add(weighInit.Key, weighInit.Value);
        }
    }

    private void PlayGame()
    {
        _unrevealedPrizes = new List<Prize>();
        var step = _steps[0];
        bool completed = false;
        var i = 0;
        // Each iteration makes one draw. Until completion, each draw becomes a new Step copied
        // from the previous one and changed by the prize; after completion, draws go to
        // _unrevealedPrizes. Example: completing on the 9th draw leaves 10 steps, initial
        // included, and 16 unrevealed prizes.
        while(i < TOTAL_PRIZES_COUNT)
        {
            i++;
            if (completed)
            {
                _unrevealedPrizes.Add(_weights.Next());
                continue;
            }

            var nextStep = new Step();
            nextStep.CreateFromStep(step);

            nextStep._prize = _weights.Next();
            switch (nextStep._prize)
            {
                case Prize.Wild:
                    // A wild adds one to every counter, so it can complete several panels at once;
                    // WinIndex and DeterminePrize then take the lowest index.
                    nextStep.IncrementCounts();
                    break;

                case Prize.Bump:
                    // Example: 40, 20, 10, 5 become 60, 30, 15, 7.5.
                    nextStep.MultiplyPrizes(BUMP_MULTIPLIER);
                    break;

                case Prize.FirstPrize:
                    nextStep.IncrementCountAt(0);
                    break;

                case Prize.SecondPrize:
                    nextStep.IncrementCountAt(1);
                    break;

                case Prize.ThirdPrize:
                    nextStep.IncrementCountAt(2);
                    break;

                case Prize.FourthPrize:
                    nextStep.IncrementCountAt(3);
                    break;
            }

            _steps.Add(nextStep);
            step = nextStep;

            // Counts start at 0 and rise by at most one per draw, and play stops at the first draw
            // that brings any counter to four. So no counter passes NUM_TO_COMPLETE, and equality
            // checks are enough.
            if (GameComplete(step))
            {
                completed = true;
            }
        }
    }

    private void DeterminePrize()
    {
        // Outside play mode a bet of 1000 is used; for example, a completed first panel at
        // multiplier 60 gives 60000.
        var betAmount = 1000d;
        if (UnityEngine.Application.isPlaying)
        {
            betAmount = Brain.instance._slotMachineModel._lastBetAmount;
        }

        var lastStep = _steps[_steps.Count - 1];
        double prize = 0;
        for (int i = 0; i < lastStep._prizeCount.Length; i++)
        {
            if (lastStep._prizeCount[i] == NUM_TO_COMPLETE)
            {
                prize = lastStep._prizes[i];
                break;
            }
        }

        _totalWinnings = betAmount * prize;
    }

    private bool GameComplete(Step step)
    {
        for (int i = 0; i < step._prizeCount.Length; i++)
        {
            if (step._prizeCount[i] == NUM_TO_COMPLETE)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the index of the first counter equal to NUM_TO_COMPLETE, or -1 if there is none.
    /// </summary>
    public int WinIndex(Step step)
    {
        for (int i = 0; i < step._prizeCount.Length; i++)
        {
            if (step._prizeCount[i] == NUM_TO_COMPLETE)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Snapshot after one draw: four completion counters, four multipliers, and the prize that
    /// produced it.
    /// </summary>
    public class Step
    {
        public int[] _prizeCount;
        public List<double> _prizes;
        public Prize _prize;

        public Step()
        {
            _prizeCount = new int[4];
            _prizes = new List<double>{ 0d, 0d, 0d, 0d };
        }

        public void SetPrizes(List<double> prizes)
        {
            for (int i = 0; i < prizes.Count; i++)
            {
                _prizes[i] = prizes[i];
            }
        }

        public void SetCounts(int[] counts)
        {
            for (int i = 0; i < counts.Length; i++)
            {
                _prizeCount[i] = counts[i];
            }
        }

        public void IncrementCounts()
        {
            for (int i = 0; i < _prizeCount.Length; i++)
            {
                _prizeCount[i]++;
            }
        }

        public void IncrementCountAt(int prizeIndex)
        {
            _prizeCount[prizeIndex]++;
        }

        public void MultiplyPrizes(float multiplier)
        {
            for (int i = 0; i < _prizes.Count; i++)
            {
                _prizes[i] *= multiplier;
            }
        }

        /// <summary>
        /// Copies values into this step's own list and array, so changing the new step leaves the
        /// previous one intact.
        /// </summary>
        public void CreateFromStep(Step step)
        {
            SetPrizes(step._prizes);
            SetCounts(step._prizeCount);
        }

        /// <summary>
        /// Example output: "Bump 1:60 0:30 2:15 0:7.5 ".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(_prize.ToString() + " ");
            for (int i = 0; i < _prizes.Count; i++)
            {
                builder.Append($"{_prizeCount[i]}:{_prizes[i]} ");
            }

            return builder.ToString();
        }
    }
}
