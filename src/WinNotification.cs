/*
 * Announces a big win. ShowWinNotifAfterBigWin logs the win in the persisted log, sets the banner
 * text and starts ShowCor, which shows the banner for _showTime seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The banner that announces a big win for a few seconds; each win is kept in the player's log,
/// the newest few only.
/// </summary>
public class WinNotification : MonoBehaviour
{
    public enum NotifType
    {
        Big,
        Mega,
        Epic
    }

    private const int MAX_KEPT = 10;

    public static WinNotification instance;

    public GameObject _banner;
    public TextBoxProxy _text;
    public float _showTime = 4f;

    private Coroutine _showing;

    private void Awake()
    {
        instance = this;
        // The banner stays hidden until the first win.
        _banner.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void ShowWinNotifAfterBigWin(ulong amount, string themeName, NotifType type)
    {
        WinNotif notif = new WinNotif { amount = amount, themeName = themeName, type = type, time = DateTime.UtcNow };

        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log != null)
        {
            if (log.winNotifs == null)
            {
                log.winNotifs = new List<WinNotif>();
            }
            log.winNotifs.Add(notif);
            if (log.winNotifs.Count > MAX_KEPT)
            {
                // New wins are added at the end, so this drops the oldest. For example, 11 entries
                // lose the one at index 0 and leave 10.
                log.winNotifs.RemoveRange(0, log.winNotifs.Count - MAX_KEPT);
            }
            log.newestWinNotifTimestamp = notif.time;
        }

        _text.text = string.Format("{0} WIN! {1:N0} coins on {2}", type.ToString().ToUpper(), amount, themeName);
        // Stopping the earlier run keeps its pending hide from cutting the new banner short. The
        // new win gets the full _showTime.
        if (_showing != null)
        {
            StopCoroutine(_showing);
        }
        _showing = StartCoroutine(ShowCor());
    }

    private IEnumerator ShowCor()
    {
        _banner.SetActive(true);
        yield return new WaitForSeconds(_showTime);
        _banner.SetActive(false);
        // Cleared so the next win does not try to stop a coroutine that has already finished.
        _showing = null;
    }
}
