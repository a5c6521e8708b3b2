/*
 * Shows the player's current tournament rank and coin winnings, read once in Start from
 * TournamentDataManager before DoneLoading is called. The static instance refers to the open
 * window from Start until OnDestroy. ShouldShow lets callers check beforehand, and returns true
 * only when a manager exists and winnings exceed zero.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full screen window that shows the player's current tournament rank and winnings while the tournament is still running.
/// </summary>
public class TournamentIsntOverScreen : FullScreenWindow {
	#region Fields

	public TMPro.TextMeshProUGUI _rankText;
	public TMPro.TextMeshProUGUI _coinText;

	public static TournamentIsntOverScreen instance = null;

	#endregion
	#region Overrides
	public override void Start()
	{
		base.Start();

		instance = this;

		var _tourneyManager = TournamentDataManager.instance;

		if (_tourneyManager != null)
		{
			var rank = _tourneyManager.GetCurrentPlayerRank();
			var winnings = _tourneyManager.GetCurrentWinnings();

			if (_rankText != null)
			{
				_rankText.text = HelperMethods.GetEndedRank(rank, false);
			}

			if (_coinText != null)
			{
				// "N0" adds group separators and drops decimals, so 12500 shows as 12,500 in an
				// en-US culture, after the sprite tag.
				_coinText.text = "<sprite=0>" + winnings.ToString("N0");
			}
		}

		// Reached even when the manager or either text field is null, so the window still finishes
		// loading.
		DoneLoading();
	}

	public override void OnDestroy() {
		base.OnDestroy();
		
		instance = null;
	}

	#endregion

	public void PlayButtonClick()
	{
		CloseButtonOnClick();
	}
	
	public void LobbyButtonClick()
	{
		UiManager.instance.GoBack(true);
	}
	public static bool ShouldShow()
	{
		var _tourneyManager = TournamentDataManager.instance;

		if (_tourneyManager != null)
		{
			var winnings = _tourneyManager.GetCurrentWinnings();

			return winnings > 0;
		}
		else
		{
			return false;
		}
	}
}
