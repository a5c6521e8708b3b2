/*
 * Tracks first-time player milestones and reports each one once: spin counts, bet levels, levels
 * reached, bonus games, machine unlocks, purchases and the first regular win. Setup builds one
 * TrackingItem per milestone family from the objectives not yet in the completed set. It hooks
 * that item's Track method to the matching game event and gives it an untrack action. Completion
 * goes through CompleteObjectiveFunc, which adds the objective to the set shared with the
 * persisted data and uploads an event; some objectives also send extra events. Setup reads the
 * completed set, so it runs once persisted data has loaded.
 */
#define ADJUST

using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.adjust.sdk;
using FC;
using UnityEngine;

public class Tracking
{
	/// <summary>
	/// This holds the last constructed instance; the static helpers return false when none exists.
	/// </summary>
	public static Tracking instance;
	public Brain _brain;
	public List<TrackingItem> _objectiveTypes = new List<TrackingItem>();
	/// <summary>
	/// This is the same set object as the persisted data's completedObjectives, so every objective
	/// added here also lands in that data.
	/// </summary>
	public HashSet<int> _completedObjectives;

	public Tracking(Brain brain)
	{
		instance = this;
		_brain = brain;
		// Setup is deferred to this callback because AddIntObjective reads _completedObjectives,
		// which stays null until the data has loaded.
		DataPersister.instance.AddOnDataLoadedCallback(new Action<PersistedData>(this.OnDataLoadedCb));
	}

	private void OnDataLoadedCb(PersistedData data)
	{
		// With no saved set, a new one is created and stored back into the data so both refer to
		// the same object.
		if (data.completedObjectives == null)
		{
			this._completedObjectives = new HashSet<int>();
			data.completedObjectives = this._completedObjectives;
		}
		else
		{
			this._completedObjectives = data.completedObjectives;
		}
		this.Setup();
	}

	public void Setup()
	{
		// Items from an earlier Setup are untracked and dropped so that rerunning after another
		// data load does not leave their handlers attached.
		for (int i = 0; i < this._objectiveTypes.Count; i++)
		{
			TrackingItem trackingItem = this._objectiveTypes[i];
			trackingItem.Destroy();
		}
		this._objectiveTypes.Clear();
		// An item starts at its first objective not already completed. One Track call completes at
		// most one objective, so a first spin callback of 25 completes only Spin1, and Spin10
		// waits for the next call with 10 or more.
		TrackingItem spins = new TrackingItem();
		this.AddIntObjective(spins, TrackingObjective.Spin1, 1, delegate
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue)
			{
				cnt = 1.0,
				mmpName = "spin_001"
			}, false);
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin1);
		});
		this.AddIntObjective(spins, TrackingObjective.Spin10, 10, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin10);
		});
		this.AddIntObjective(spins, TrackingObjective.Spin20, 20, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin20);
		});
		this.AddIntObjective(spins, TrackingObjective.Spin50, 50, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin50);
		});
		this.AddIntObjective(spins, TrackingObjective.Spin100, 100, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.spin100);
		});
		// With a null action, these milestones get only the generic upload from
		// CompleteObjectiveFunc.
		this.AddIntObjective(spins, TrackingObjective.Spin200, 200, null);
		this.AddIntObjective(spins, TrackingObjective.Spin300, 300, null);
		// The item is hooked up only when something is left; if every spin objective is already
		// completed, it is neither subscribed nor kept in the list.
		if (spins.ObjectivesLeft > 0)
		{
			spins.SetReady(delegate
			{
				this._brain._slotMachineModel._onSlotMachineSpin -= spins.Track;
			});
			this._brain._slotMachineModel._onSlotMachineSpin -= spins.Track;
			this._brain._slotMachineModel._onSlotMachineSpin += spins.Track;
			this._objectiveTypes.Add(spins);
		}
		TrackingItem betLevels = new TrackingItem();
		// Bet thresholds run from 0 to 4, so Bet1 completes on the first _onBet call whose value
		// is 0 or more.
		this.AddIntObjective(betLevels, TrackingObjective.Bet1, 0, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel1);
		});
		this.AddIntObjective(betLevels, TrackingObjective.Bet2, 1, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel2);
		});
		this.AddIntObjective(betLevels, TrackingObjective.Bet3, 2, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel3);
		});
		this.AddIntObjective(betLevels, TrackingObjective.Bet4, 3, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel4);
		});
		this.AddIntObjective(betLevels, TrackingObjective.Bet5, 4, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.betlevel5);
		});
		if (betLevels.ObjectivesLeft > 0)
		{
			betLevels.SetReady(delegate
			{
				this._brain._slotMachineModel._onBet -= betLevels.Track;
			});
			this._brain._slotMachineModel._onBet += betLevels.Track;
			this._objectiveTypes.Add(betLevels);
		}
		TrackingItem levelUps = new TrackingItem();
		// Level thresholds are compared with the value passed by _onLevelIncreased; Level2
		// completes once that value is at least 2.
		this.AddIntObjective(levelUps, TrackingObjective.Level2, 2, delegate
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue)
			{
				cnt = 1.0,
				mmpName = "level_002"
			}, false);
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level2);
		});
		this.AddIntObjective(levelUps, TrackingObjective.Level3, 3, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level3);
		});
		this.AddIntObjective(levelUps, TrackingObjective.Level5, 5, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level5);
		});
		// Level6 and Level9 carry no extra event, only the generic completion upload.
		this.AddIntObjective(levelUps, TrackingObjective.Level6, 6, null);
		this.AddIntObjective(levelUps, TrackingObjective.Level7, 7, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level7);
		});
		this.AddIntObjective(levelUps, TrackingObjective.Level9, 9, null);
		this.AddIntObjective(levelUps, TrackingObjective.Level10, 10, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level10);
		});
		this.AddIntObjective(levelUps, TrackingObjective.Level15, 15, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level15);
		});
		this.AddIntObjective(levelUps, TrackingObjective.Level20, 20, delegate
		{
			TryUploadAdjustEvent(AdjustExtension.EventTokenIndex.level20);
		});
		if (levelUps.ObjectivesLeft > 0)
		{
			levelUps.SetReady(delegate
			{
				this._brain._xp._onLevelIncreased -= levelUps.Track;
			});
			this._brain._xp._onLevelIncreased += levelUps.Track;
			this._objectiveTypes.Add(levelUps);
		}
		TrackingItem bonusGames = new TrackingItem();
		// Each bonus game objective completes once the value passed by _onBonusGamePlayed reaches
		// 1, 3, 5, then 10, one objective per callback.
		this.AddIntObjective(bonusGames, TrackingObjective.BonusGame1, 1, null);
		this.AddIntObjective(bonusGames, TrackingObjective.BonusGame3, 3, null);
		this.AddIntObjective(bonusGames, TrackingObjective.BonusGame5, 5, null);
		this.AddIntObjective(bonusGames, TrackingObjective.BonusGame10, 10, null);
		if (bonusGames.ObjectivesLeft > 0)
		{
			bonusGames.SetReady(delegate
			{
				this._brain._slotMachineModel._onBonusGamePlayed -= bonusGames.Track;
			});
			this._brain._slotMachineModel._onBonusGamePlayed -= bonusGames.Track;
			this._brain._slotMachineModel._onBonusGamePlayed += bonusGames.Track;
			this._objectiveTypes.Add(bonusGames);
		}
		TrackingItem slotMachines = new TrackingItem();
		// SlotMachine1 has threshold 0, so it completes on the first unlock callback with a
		// non-negative value; SlotMachine2 then needs a value of 1 or more and sends its own extra
		// event.
		this.AddIntObjective(slotMachines, TrackingObjective.SlotMachine1, 0, null);
		this.AddIntObjective(slotMachines, TrackingObjective.SlotMachine2, 1, delegate
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue)
			{
				cnt = 1.0,
				mmpName = "machine_unlock_01"
			}, false);
		});
		this.AddIntObjective(slotMachines, TrackingObjective.SlotMachine3, 2, null);
		this.AddIntObjective(slotMachines, TrackingObjective.SlotMachine4, 3, null);
		if (slotMachines.ObjectivesLeft > 0)
		{
			slotMachines.SetReady(delegate
			{
				KeyManager.OnMachineUnlock -= slotMachines.Track;
			});
			KeyManager.OnMachineUnlock += slotMachines.Track;
			this._objectiveTypes.Add(slotMachines);
		}
		TrackingItem coinPurchases = new TrackingItem();
		this.AddIntObjective(coinPurchases, TrackingObjective.BoughtCoins, 1, null);
		if (coinPurchases.ObjectivesLeft > 0)
		{
			// The purchase hooks assign the IAPManager field instead of adding to it, so this item
			// replaces any handler already there, and untracking sets the field to null.
			coinPurchases.SetReady(delegate
			{
				IAPManager._onCoinSkuBought = null;
			});
			IAPManager._onCoinSkuBought = new Action<int>(coinPurchases.Track);
			this._objectiveTypes.Add(coinPurchases);
		}
		TrackingItem promoPurchases = new TrackingItem();
		this.AddIntObjective(promoPurchases, TrackingObjective.BoughtPromo, 1, null);
		if (promoPurchases.ObjectivesLeft > 0)
		{
			promoPurchases.SetReady(delegate
			{
				IAPManager._onPromoSkuBought = null;
			});
			IAPManager._onPromoSkuBought = new Action<int>(promoPurchases.Track);
			this._objectiveTypes.Add(promoPurchases);
		}
		// Win1 completes on the first regular-win callback whose value is at least 1.
		TrackingItem regularWins = new TrackingItem();
		this.AddIntObjective(regularWins, TrackingObjective.Win1, 1, null);
		if (regularWins.ObjectivesLeft > 0)
		{
			regularWins.SetReady(delegate
			{
				this._brain._slotMachineModel._onSlotMachineWinRegular -= regularWins.Track;
			});
			this._brain._slotMachineModel._onSlotMachineWinRegular -= regularWins.Track;
			this._brain._slotMachineModel._onSlotMachineWinRegular += regularWins.Track;
			this._objectiveTypes.Add(regularWins);
		}
	}

	/// <summary>
	/// Objectives already in the completed set are skipped, so a rebuilt item resumes at the first
	/// unfinished threshold of its family.
	/// </summary>
	private void AddIntObjective(TrackingItem ti, TrackingObjective objective, int amt, Action completeObjectiveFunc = null)
	{
		if (!this._completedObjectives.Contains((int)objective))
		{
			ti.AddIntItem(objective, amt, completeObjectiveFunc);
		}
	}

	/// <summary>
	/// This is the float counterpart: it queues a float threshold through AddFloatItem when the
	/// objective is not yet complete.
	/// </summary>
	private void AddFloatObjective(TrackingItem ti, TrackingObjective objective, float amt, Action completeObjectiveFunc = null)
	{
		if (!this._completedObjectives.Contains((int)objective))
		{
			ti.AddFloatItem(objective, amt, completeObjectiveFunc);
		}
	}

	/// <summary>
	/// Returns false instead of throwing when no Tracking has been constructed.
	/// </summary>
	public static bool IsObjectiveComplete(TrackingObjective objective)
	{
		return !(instance == null) && instance._completedObjectives.Contains((int)objective);
	}

	public static bool CompleteObjective(TrackingObjective objective)
	{
		return !(instance == null) && instance.CompleteObjectiveFunc(objective);
	}

	/// <summary>
	/// A duplicate returns false and uploads nothing. Otherwise the objective is recorded in the
	/// shared set before the upload, so any later call for it is a no-op.
	/// </summary>
	public bool CompleteObjectiveFunc(TrackingObjective objective)
	{
		if (this._completedObjectives.Contains((int)objective))
		{
			FC.Debug.Log("tried to CompleteObjective, but already complete: " + objective);
			return false;
		}

		FC.Debug.Log("CompleteObjective: " + objective);
		this._completedObjectives.Add((int)objective);
		// The event carries the current machine name in sub3 and the objective's enum name in
		// sub6. It passes true, so TrackingEngine queues it through TrackingEventManager.
		TrackingEvent e = new TrackingEvent(TrackingEventCategory.ftue);
		e.sub3 = HelperMethods.CurrentSlotMachineName;
		e.sub6 = objective.ToString();
		e.cnt = 1.0;
		TrackingEngine.UploadEvent(e, true);
		return true;
	}

	/// <summary>
	/// Because ADJUST is defined at the top of this file, calls to this method are kept; without
	/// that define, the compiler drops every call to it in this file.
	/// </summary>
	[Conditional("ADJUST")]
	private void TryUploadAdjustEvent(AdjustExtension.EventTokenIndex ev)
	{
		// A null or empty token for the index means no event is sent.
		string adjustToken = AdjustExtension.GetAdjustToken(ev);
		if (!string.IsNullOrEmpty(adjustToken))
		{
			AdjustEvent e = new AdjustEvent(adjustToken);
			Adjust.trackEvent(e);
		}
	}
}
