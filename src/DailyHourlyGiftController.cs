/*
 * Refreshes the hourly bonus and the daily gift every frame once tuning data has arrived, and
 * exposes the actions that open their windows or collect them. OpenDailyWheel grants the wheel
 * prize through DailyGiftController before creating the window. OpenDailyBonus only computes the
 * prize breakdown for display and leaves streak, credits and save data unchanged.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class DailyHourlyGiftController : MonoBehaviour
{
   [SerializeField] private Bonus _bonus;
   [SerializeField] private DailyGiftController _dailyGiftController;
   
   public static DailyHourlyGiftController _instance = null;

   private void Start()
   {
      _instance = this;
   }

   private void Update()
   {
      if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
         return;
      
      // The hourly bonus is not refreshed while it is being collected, unless its window is
      // showing.
      if (!_bonus._CollectingBonus || _bonus._showingBonus)
         _bonus.BUpdate();

      // DailyGiftController has no Update of its own; its display refresh is driven from here.
      _dailyGiftController.BUpdate();
   }

   public void CollectBonuses()
   {
      if (AudioPlayer.instance != null)
      {
         AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick); 
      }

      if (_bonus != null && _bonus._IsBonusReady)
      {
         _bonus.GetBonus(transform, CoinSpewType.Normal);
      }
   }

   public void OpenDailyWheel()
   {
      if (!_dailyGiftController._IsGiftReady || !TuningDataManager.instance._tuningDataDownloaded)
      {
         return;
      }

      // The prize is credited and saved here, before the window loads, so closing the window does
      // not undo it.
      _dailyGiftController.SetUpWheelDataAndGrantPrize();
      // Both window methods load the same resource path from the footprint settings but take
      // different components from it.
      GameObject _window = GameObject.Instantiate(Resources.Load(GameSettings.instance._footprint.dailyBonus)) as GameObject;
      var window = _window.GetComponent<DailyWheelWindow>();
      window.transform.localScale = Vector3.one;
      window.Init();
   }

   public void SpawnBonusWindow(float baseAmt, float bonusAmt, float returnAmt, bool isHourly)
   {
      GameObject _window = GameObject.Instantiate(Resources.Load(GameSettings.instance._footprint.dailyBonus)) as GameObject;
      _window.transform.localScale = Vector3.one;
      var window = _window.GetComponent<DailyHourlyWindow>();
      window.SetValues(baseAmt, bonusAmt, returnAmt, isHourly);
   }

   /// <summary>
   /// Repeats the prize math of DailyGiftController.GetGift: base 1000, returning 1.5 and VIP 2
   /// give base 1000, bonus 1500 and return 500.
   /// </summary>
   public void OpenDailyBonus()
   {
      if (_dailyGiftController._IsGiftReady)
      {
         if (TuningDataManager.instance._tuningDataDownloaded == false)
         {
            FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
            return;
         }

         float _prizeS = TuningDataManager._data.dailyBase;
         float _prizeR = 0;

         DateTime _todayDate = ServerTimeManager.instance.GetServerTimeLocal().Date;

         bool _yesterdayOpened = DataPersister.instance._data.lastDayPlayed.Date == _todayDate.AddDays(-1).Date;

         if (_yesterdayOpened)
         {
            _prizeR = _prizeS * (TuningDataManager._data.dailyReturningMultiplier - 1);
         }

         float _prizeA = 0;
         if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
         {
            _prizeA = (_prizeS + _prizeR) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
            _prizeA -= _prizeS;
            _prizeA -= _prizeR;
         }


         SpawnBonusWindow(_prizeS, _prizeA, _prizeR, false);
      }
   }

   public void OpenHourlyBonus()
   {
      if (_bonus._IsBonusReady)
      {
         if (TuningDataManager.instance._tuningDataDownloaded == false)
         {
            FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
            return;
         }

         float _prizeS = TuningDataManager._data.hourlyBase;
         float _prizeR = 0;

         // The hourly returning extra depends on an existing streak of days, not on the date of
         // the last play.
         if (DataPersister.instance._data.daysPlayedInARow > 0)
         {
            _prizeR = _prizeS * (TuningDataManager._data.hourlyReturningMultiplier - 1);
         }

         float _prizeA = 0;
         if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
         {
            _prizeA = (_prizeS + _prizeR) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
            _prizeA -= _prizeS;
            _prizeA -= _prizeR;
         }

         _bonus.GetBonus(transform, CoinSpewType.Normal);
      }
   }
}
