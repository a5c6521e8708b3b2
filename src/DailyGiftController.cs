/*
 * Tracks when the once-a-day gift can be collected, shows either a countdown or a collect button,
 * and grants coins as a fixed daily amount or as a weighted wheel draw. Readiness compares the
 * server clock with _nextCollectionTime. Start seeds that time from the saved last-play day, and
 * each grant moves it to the next day. BUpdate is called from DailyHourlyGiftController's Update
 * and redraws the buttons and text at most once per second. A grant updates the streak, the
 * last-play day and the credits, uploads a tracking event and saves; in GetGift, _isCollectingGift
 * stays set until GetBonus_Complete runs after the coin animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;

public class DailyGiftController : MonoBehaviour
{
   public UnityEngine.UI.Button _displayButton;
   public TMPro.TextMeshProUGUI _displayText;
   public GameObject _displayDecoration;
   public UnityEngine.UI.Button _offButton;
   public GameObject _coinSource;
   /// <summary>
   /// Set to true on the first read of _IsGiftReady that passes the tuning, server-time and data
   /// checks.
   /// </summary>
   public bool _checkedDailyBonus = false;
   protected bool _isCollectingGift = false;
   /// <summary>
   /// Whole second of unscaled time at which BUpdate last refreshed, so the refresh runs at most
   /// once per second.
   /// </summary>
   protected float _prevUpdateSec = 0;
   public DateTime _nextCollectionTime = DateTime.MinValue;
   public bool _CollectingGift
   {
      get
      {
         return _isCollectingGift;
      }
   }

   /// <summary>
   /// Converted to UTC on each read, treating a local or unspecified Kind as local time, so the day
   /// starts that grants store can be compared with the UTC server clock.
   /// </summary>
   public DateTime _NextCollectionTime
   {
      get
      {
         return _nextCollectionTime.ToUniversalTime();
      }
   }

   /// <summary>
   /// Reading this property has side effects: it marks _checkedDailyBonus, and on a first session
   /// without the first-session gift setting it can write lastDayPlayed and push the next
   /// collection a day ahead. It returns false until tuning data, server time and persisted data
   /// are all available.
   /// </summary>
   public bool _IsGiftReady
   {
      get
      {
         if (TuningDataManager.instance._tuningDataDownloaded == false || ServerTimeManager.instance._hasServerTime == false)
            return false;

         PersistedData data = DataPersister.instance._data;
         if (data == null)
            return false;

         if (_checkedDailyBonus == false)
         {
            _checkedDailyBonus = true;
         }

         if (data.numSessions == 1)
         {
            // With the first-session gift enabled, the gift stays unavailable until a slot machine
            // has been recorded in the log, and then falls through to the time check.
            if (GameSettings.instance._giveDailyGiftOnFirstSession)
            {
               string lastSlotMachine = DataPersister.instance._log.lastSlotMachine;
               if (String.IsNullOrEmpty(lastSlotMachine))
                  return false;
            }
            else
            {
               // Otherwise the first session starts the clock: lastDayPlayed is stamped with the
               // current server time only if it is still unset, so the first gift becomes due one
               // day later.
               if (!HelperMethods.IsSet(data.lastDayPlayed))
               {
                  data.lastDayPlayed = ServerTimeManager.instance.GetServerTimeLocal();
                  _nextCollectionTime = data.lastDayPlayed.AddDays(1);
               }
            }
         }

         // Both sides are in UTC, as a DateTime comparison does not take the Kind into account.
         return ServerTimeManager.instance.GetServerTimeUtcNow() >= _NextCollectionTime;
      }
   }

   /// <summary>
   /// Label for the display button while the gift is ready; it is also written as soon as tuning
   /// data arrives.
   /// </summary>
   public string _displayTextValue = "COLLECT!";

   private void Start()
   {
      if (_displayButton == null)
         FC.Debug.LogError("[DailyGiftController] Must have a display button reference");

      if (_offButton == null)
         FC.Debug.LogError("[DailyGiftController] Must have an off button reference");

      
      instance = this;

      // After saved data loads, the gift is due one day after the stored last-play value, so a
      // stored day start makes it due at the start of the following day, kept in UTC.
      DataPersister.instance.AddOnDataLoadedCallback((PersistedData pd) =>
      {
         _nextCollectionTime = pd.lastDayPlayed.AddDays(1).ToUniversalTime();
      });

      TuningDataManager.instance.AddOnGotTuningDataCallback((TuningData td) =>
      {
         _displayText.text = _displayTextValue;
      });
   }

   public static DailyGiftController instance = null;

   public void BUpdate()
   {
      // Example: at unscaledTime 5.7 the cast gives 5, the field becomes 5, and the next refresh
      // runs once the time reaches 6.0. Nothing is refreshed before tuning data arrives.
      if (_prevUpdateSec < (uint)Time.unscaledTime && TuningDataManager.instance._tuningDataDownloaded)
      {
         _prevUpdateSec = (uint)Time.unscaledTime;
         
         // An ongoing collection keeps the collect button up until GetBonus_Complete clears the
         // flag, even though _IsGiftReady turns false as soon as the grant moves the next
         // collection time.
         if (_IsGiftReady || _isCollectingGift)
         {
            _displayButton.gameObject.SetActive(true);
            _displayButton.interactable = true;
            if (_displayDecoration != null)
            {
               _displayDecoration.SetActive(true);
            }
            
            _offButton.targetGraphic.enabled = false;
            _offButton.gameObject.SetActive(false);
            _displayText.text = _displayTextValue;
         }
         else
         {
            _displayButton.interactable = false;
            if (_displayDecoration != null)
            {
               _displayDecoration.SetActive(false);
            }
            

            _offButton.gameObject.SetActive(true);
            _offButton.targetGraphic.enabled = true;

            // If any prerequisite is missing, LOADING is shown instead of a countdown.
            if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded
               || ServerTimeManager.instance == null || !ServerTimeManager.instance._hasServerTime
               || !DataPersister.instance._loadedData)
            {
               _displayText.text = "LOADING";
            }
            else
            {
               var timeToNext = TimeToNextGift();
               // A gift that is due but still waits (a first session before any machine) has no time left.
               if (timeToNext < TimeSpan.Zero)
                  timeToNext = TimeSpan.Zero;
               // Example: 1 day 2 h 3 min 4 s shows as "01:02:03:04"; under one day the days field
               // is dropped, as in "02:03:04".
               if (timeToNext.Days > 0)
               {
                  _displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", timeToNext.Days, timeToNext.Hours, timeToNext.Minutes, timeToNext.Seconds);
               }
               else
               {
                  _displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeToNext.Hours, timeToNext.Minutes, timeToNext.Seconds);
               }
            }
         }
      }
   }
   
   public void ButtonClicked_On()
   {
      GetGift();
   }

   public void ButtonClicked_Off()
   {
      AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
      UiManager.instance.ShowIAPScreen(transform, false, false);
      IAPScreen._refer = "collect_daily_bonus";
   }

   /// <summary>
   /// Negative once the collection time has passed, which BUpdate clamps to zero.
   /// </summary>
   public TimeSpan TimeToNextGift()
   {
      return (_NextCollectionTime - ServerTimeManager.instance.GetServerTimeUtcNow());
   }

   public bool GetGift()
   {
      // Default path for the on-button: coins spew from _coinSource with the reversed normal spew.
      return GetGift(_coinSource.transform, CoinSpewType.NormalReversed);
   }

   /// <summary>
   /// Returns false if the gift is not ready or a collection is already running. Prize = base S +
   /// returning extra R (when yesterday was the last day played) + VIP extra A. Example: base 1000
   /// with returning multiplier 1.5 gives R = 500; VIP multiplier 2 gives A = (1000+500)*2 - 1500 =
   /// 1500, for a total of 3000.
   /// </summary>
   public bool GetGift(Transform _effectSpawnLoc, CoinSpewType _spewType, Action onSpewFinish = null)
   {
      if (_IsGiftReady && _isCollectingGift == false)
      {
         if (TuningDataManager.instance._tuningDataDownloaded == false)
         {
            FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
            return false;
         }

         FC.Debug.Log("GetGift - opening chest!");

         // Set before any state changes, so a second click during the animation fails the guard
         // above.
         _isCollectingGift = true;

         DateTime _todayDate = ServerTimeManager.instance.GetServerTimeLocal().Date;

         float _prizeO = 0;
         float _prizeS = TuningDataManager._data.dailyBase;
         float _prizeR = 0;

         // Compares calendar days only: a last play at any hour yesterday extends the streak,
         // while an older day resets it to 0.
         bool _yesterdayOpened = DataPersister.instance._data.lastDayPlayed.Date == _todayDate.AddDays(-1).Date;

         if (_yesterdayOpened)
         {
            _prizeR = _prizeS * (TuningDataManager._data.dailyReturningMultiplier - 1);
            ++DataPersister.instance._data.daysPlayedInARow;
         }
         else
         {
            DataPersister.instance._data.daysPlayedInARow = 0;
         }

         float _prizeA = 0;
         // The VIP extra applies only above level 0 and is the amount added on top of S + R, so
         // the total becomes (S + R) times the VIP multiplier.
         if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
         {
            _prizeA = (_prizeS + _prizeR) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
            _prizeA -= _prizeS; 
            _prizeA -= _prizeR; 
         }

         _prizeO = _prizeS + _prizeA + _prizeR;

         // Stores the start of today, so the next gift is due at the start of the next day
         // whatever the hour of collection.
         DataPersister.instance._data.lastDayPlayed = _todayDate;
         _nextCollectionTime = _todayDate.AddDays(1);

         // The prize is cast to UInt64, so any fractional part is dropped from the tracked amount.
         TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.daily_bonus)
         {
            coin_source = (UInt64)_prizeO,
            val = DataPersister.instance._data.daysPlayedInARow
         });

         // With _isClassic set and _isLights unset, credits arrive with a slot-win style count
         // over a time derived from the prize; otherwise coins spew for 2 seconds toward the
         // total-credits display and completion follows after 2 seconds.
         if (GameSettings.instance._isClassic && !GameSettings.instance._isLights)
         {
            Brain.instance._credits.AddCredits(_prizeO, true, CreditBalanceModel.Giver.SlotMachineWin, _prizeO / 10f);
            SpewManager.instance.LoopCoinAudio(CreditBalance.AnimationTimeForWinAmountSpew(_prizeO, _prizeO / 10f));
            // Combining a delegate with a null onSpewFinish leaves just GetBonus_Complete, so the
            // collecting flag is still cleared.
            HelperMethods.CallAfterDelay(GetBonus_Complete + onSpewFinish);
         }
         else
         {
            Brain.instance._credits.AddCredits(_prizeO);
            SpewManager.instance.SpewCoinsLoop(2f, _effectSpawnLoc, Vector3.zero, CreditBalance.instanceTotalCredits, default(Vector3), _prizeO, true, true);
            HelperMethods.CallAfterDelay(GetBonus_Complete + onSpewFinish, 2f);
         }

         // Persists the new streak and the new last-play day.
         DataPersister.instance.SaveData(true);
         
         return true;
      }

      return false;
   }

   protected void GetBonus_Complete()
   {
      // OnGiftCollected fires before _isCollectingGift is cleared, so its handlers still see a
      // collection in progress.
      if(OnGiftCollected != null)
        OnGiftCollected();
        
      _isCollectingGift = false;
   }

   public event Action OnGiftCollected;

   /// <summary>
   /// Coin prize per wheel slot, already multiplied by dailyBase; filled by ParseWeightsFile.
   /// </summary>
   [HideInInspector]
   public List<double> _prizes = null;
   /// <summary>
   /// Weighted draw of wheel slot indices, rebuilt on each successful parse.
   /// </summary>
   private URandom.ShuffleBagCollection<int> _prizeWeights = null;

   [HideInInspector]
   public int _winningIndex = 0;

   [HideInInspector]
   public double _totalBonus = 0;

   [HideInInspector]
   public bool _gotReturnBonus = false;
   [HideInInspector]
   public float _jackpotAmount = 0f;
   /// <summary>
   /// Players below this XP level are limited to slots whose prize multiplier reaches
   /// _lowLevelBonusMultiplierLimit, and never get slot 0; a value of 0 turns the rule off.
   /// </summary>
   private int _lowLevelBonusLevel = 0;
   private float _lowLevelBonusMultiplierLimit = 0;

   /// <summary>
   /// Draws and credits the wheel prize immediately. Unlike GetGift, the VIP multiplier applies at
   /// every level, and the returning multiplier scales the whole prize: a 2000 slot with VIP 1.5
   /// and returning 2 gives 6000. The results stay in _winningIndex, _totalBonus and
   /// _gotReturnBonus.
   /// </summary>
   public void SetUpWheelDataAndGrantPrize()
   {
      ParseWeightsFile(TuningDataManager._data._dailyWheelData);

      float _vipMultipler = Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
      float _returningMultiplier = 1f;
      DateTime _todayDate = ServerTimeManager.instance.GetServerTimeLocal().Date;
      bool _yesterdayOpened = DataPersister.instance._data.lastDayPlayed.Date == _todayDate.AddDays(-1).Date;

      if (_yesterdayOpened)
      {
         DataPersister.instance._data.daysPlayedInARow++;
         _returningMultiplier = TuningDataManager._data.dailyReturningMultiplier;

         _gotReturnBonus = true;
      }
      else
      {
         DataPersister.instance._data.daysPlayedInARow = 0;
      }

      _winningIndex = _prizeWeights.Next();

      ObscuredInt _userLevel = DataPersister.instance._data.xpLevel;

      // Example with dailyBase 1000 and a limit of 3: a 2000 slot has ratio 2 and is drawn again,
      // while a 5000 slot is kept.
      if(_lowLevelBonusLevel > 0 && (int) _userLevel < _lowLevelBonusLevel)
      {
        while (_prizes[_winningIndex] / TuningDataManager._data.dailyBase < _lowLevelBonusMultiplierLimit || _winningIndex == 0)
        {
          _winningIndex = _prizeWeights.Next();
        }
      }

      _totalBonus = _prizes[_winningIndex] * _vipMultipler * _returningMultiplier;
      Brain.instance._credits.AddCredits(_totalBonus);

      DataPersister.instance._data.lastDayPlayed = _todayDate;
      // Also records the exact UTC time of this collection in bcctd, alongside the day start
      // stored in lastDayPlayed.
      DataPersister.instance._data.bcctd = ServerTimeManager.instance.GetServerTimeUtcNow();
      _nextCollectionTime = _todayDate.AddDays(1);

      TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.daily_bonus)
      {
         coin_source = (UInt64)_totalBonus,
         val = DataPersister.instance._data.daysPlayedInARow
      });
        
      DataPersister.instance.SaveData(true);
   }
   
   /// <summary>
   /// Reads three comma-separated lines: prize multipliers, integer weights, and limits (level,
   /// then multiplier limit). For "1,2,5", "50,30,20" and "3,2" with dailyBase 1000, the prizes are
   /// 1000, 2000 and 5000, and players below level 3 can win only slots 1 and 2. Empty data leaves
   /// earlier results in place.
   /// </summary>
   private void ParseWeightsFile( string data)
   {
      if(String.IsNullOrEmpty(data))
        return;
        
      string[] _linesSplit =  data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
      string[] _prizesSplit = _linesSplit[0].Split(',');
      string[] _weightsSplit = _linesSplit[1].Split(',');
      string[] _limitsSplit = _linesSplit[2].Split(',');

      // A limits line with fewer than two values logs an error and keeps the previous prizes and
      // weights.
      if (_limitsSplit.Length < 2)
      {
         FC.Debug.LogError("Bad input data.");
         return;
      }
      _prizeWeights = new URandom.ShuffleBagCollection<int>(0, Brain.instance._rnd._rand);
      _prizes = new List<double>();

      int _cnt = _prizesSplit.Length;
      for (var i = 0; i < _cnt; ++i)
      {
         // Prizes and the multiplier limit are parsed with the invariant culture, so a dot is the
         // decimal separator whatever the device locale.
         float _prize = float.Parse(_prizesSplit[i], CultureInfo.InvariantCulture);
        _prizes.Add(_prize * TuningDataManager._data.dailyBase);
        // Slot i gets its weight from column i of the weights line.
        _prizeWeights.Add(i, int.Parse(_weightsSplit[i]));
      }
      
      _lowLevelBonusLevel = int.Parse(_limitsSplit[0]);
      _lowLevelBonusMultiplierLimit = float.Parse(_limitsSplit[1], CultureInfo.InvariantCulture);
   }
   
   /// <summary>
   /// Helper to test the distribution of daily gift wheel prizes.
   /// </summary>
   public void TestDailyWheelWeights()
   {
      ParseWeightsFile(TuningDataManager._data._dailyWheelData);
      
      int _cnt = _prizes.Count;
      int[] _outputResults = new int[_cnt];
      // Runs a million draws with the same low-level rule as SetUpWheelDataAndGrantPrize, without
      // crediting coins or touching saved data. Each win rate is the count over the draws, so
      // 200000 wins gives 0.2.
      int _iterations = 1000000;
      ObscuredInt _userLevel = DataPersister.instance._data.xpLevel;
      for (var i = 0; i < _iterations ; ++i)
      {
         int _index = _prizeWeights.Next();
         
         if(_lowLevelBonusLevel > 0 && (int) _userLevel < _lowLevelBonusLevel)
         {
           while (_prizes[_index] / TuningDataManager._data.dailyBase < _lowLevelBonusMultiplierLimit || _index == 0)
           {
             _index = _prizeWeights.Next();
           }
         }
         
         _outputResults[_index]++;
      }

      string _responseString = string.Empty;

      // Writes one line per slot index with its win count, rate and coin prize.
      for (int i = 0; i < _outputResults.Length; i++)
      {
         _responseString += "Index: " + i + ", Win Count: " +  _outputResults[i] +  ", Win Rate: " + ((float)_outputResults[i] / (float)_iterations) + ", Prize: " + _prizes[i] + "\n";
      }

      FC.Debug.LogError(_responseString);
   }
}
