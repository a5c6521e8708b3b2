/*
 * Holds one voice's set of voice-over clips, which AudioPlayerGlobalAudio.GetVoPack selects by
 * VoPack type. The only logic is GetRandomExclamation, which builds a pool of exclamation clips
 * the first time it is asked and then draws a uniformly random clip from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioVoPack : MonoBehaviour
{
	public FCSoundClip _lights_VO_bonus;

	public FCSoundClip _lights_VO_onemore;

	public FCSoundClip _lights_VO_chance;

	public FCSoundClip _lights_VO_doublewildchance;

	public FCSoundClip _lights_VO_1_Bonus;

	public FCSoundClip _lights_VO_2_Bonus;

	public FCSoundClip _lights_VO_3_Bonus;

	public FCSoundClip _lights_VO_4_Bonus;

	public FCSoundClip _lights_VO_5_Bonus;

	public FCSoundClip _lights_VO_6_Bonus;

	public FCSoundClip _lights_VO_7_Bonus;

	public FCSoundClip _lights_VO_8_Bonus;

	public FCSoundClip _lights_VO_9_Bonus;

	public FCSoundClip _lights_VO_10_Bonus;

	public FCSoundClip _lights_VO_Retrigger;

	public FCSoundClip _lights_VO_twomore;

	public FCSoundClip _lights_VO_bonus_to_wild;

	public FCSoundClip _lights_VO_five_of_a_kind;

	public FCSoundClip _lights_VO_big_win;

	public FCSoundClip _lights_VO_mega_win;

	public FCSoundClip _lights_VO_epic_win;

	public FCSoundClip _lights_VO_congratulations;

	public FCSoundClip _lights_wild_chance;

	public FCSoundClip _twoTimes;

	public FCSoundClip _threeTimes;

	public FCSoundClip _fiveTimes;

	public FCSoundClip _lights_VO_Amazing;

	public FCSoundClip _lights_VO_Awesome;

	public FCSoundClip _lights_VO_Crazy;

	public FCSoundClip _lights_VO_Fabulous;

	public FCSoundClip _lights_VO_GoodLuck;

	public FCSoundClip _lights_VO_ThankYou;

	public FCSoundClip _lights_VO_Wow;

	public FCSoundClip _lights_VO_YouAreAStar;

	public FCSoundClip _lights_VO_YouAreHavingFun;

	public FCSoundClip _lights_VO_YoureAWinner;

	public FCSoundClip _lights_VO_Sweet;

	[Header("Lights Bonus Game Sounds")]
	public FCSoundClip _startVO;

	public FCSoundClip[] _youWonXBonusPrizeVO;

	public FCSoundClip _bonusPrizeSelectionVO;

	public FCSoundClip[] _youWonXBonusSelectionAnd7FreeSpinsVO;

	public FCSoundClip _freeGamesStartVO;

	public FCSoundClip _levelUpVO;

	public FCSoundClip _totalBonusPrizesVO;

	public FCSoundClip[] _selectionsRemainingVO;

	public FCSoundClip _youWon7FreeGames;

	public FCSoundClip _youWon12FreeGames;

	public FCSoundClip _youWon50FreeGames;

	public FCSoundClip _selectADragon;

	public FCSoundClip _tapTheScreen;

	public FCSoundClip _youWonPachinko;

	public FCSoundClip[] _wonCredits;

	/// <summary>
	/// Built lazily by CreateRandomExclamationsList. It draws only on Amazing, Awesome, Crazy,
	/// Fabulous, Wow and Sweet. GoodLuck, ThankYou, YouAreAStar, YouAreHavingFun and YoureAWinner
	/// are never part of it.
	/// </summary>
	private List<FCSoundClip> _randomExclamations;

	/// <summary>
	/// A candidate joins the pool only if its FCSoundClip has an AudioClip assigned, so unfilled
	/// slots in the inspector are never picked.
	/// </summary>
	private void CreateRandomExclamationsList()
	{
		this._randomExclamations = new List<FCSoundClip>();
		if (this._lights_VO_Amazing._audioClip != null)
		{
			this._randomExclamations.Add(this._lights_VO_Amazing);
		}
		if (this._lights_VO_Awesome._audioClip != null)
		{
			this._randomExclamations.Add(this._lights_VO_Awesome);
		}
		if (this._lights_VO_Crazy._audioClip != null)
		{
			this._randomExclamations.Add(this._lights_VO_Crazy);
		}
		if (this._lights_VO_Fabulous._audioClip != null)
		{
			this._randomExclamations.Add(this._lights_VO_Fabulous);
		}
		if (this._lights_VO_Wow._audioClip != null)
		{
			this._randomExclamations.Add(this._lights_VO_Wow);
		}
		if (this._lights_VO_Sweet._audioClip != null)
		{
			this._randomExclamations.Add(this._lights_VO_Sweet);
		}
	}

	/// <summary>
	/// The pool is rebuilt whenever it is null or empty, so it is rebuilt on every call while no
	/// candidate has a clip.
	/// </summary>
	public FCSoundClip GetRandomExclamation()
	{
		if (this._randomExclamations == null || this._randomExclamations.Count == 0)
		{
			this.CreateRandomExclamationsList();
		}
		// The int overload of Random.Range excludes its maximum: with four clips in the pool the
		// index is 0, 1, 2 or 3.
		return this._randomExclamations[UnityEngine.Random.Range(0, this._randomExclamations.Count)];
	}
}
