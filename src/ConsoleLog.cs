using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the latest log messages of this run, so they can be shown in the debug console or sent to
/// the server with an error report.
/// </summary>
public class ConsoleLog : MonoBehaviour
{
    private const int MAX_LOGS = 300;

    public static ConsoleLog instance;

    public List<string> _logs = new List<string>();

    private void Awake()
    {
        instance = this;
        Application.logMessageReceived += OnLogMessage;
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= OnLogMessage;
        if (instance == this)
        {
            instance = null;
        }
    }

    private void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        if (_logs.Count >= MAX_LOGS)
        {
            _logs.RemoveAt(0);
        }

        _logs.Add(type == LogType.Log ? condition : type + ": " + condition);
    }

    public void Clear()
    {
        _logs.Clear();
    }

    public void SendLogDump()
    {
        RemoteSaves.instance.UploadLogDump(string.Join("\n", _logs), RemoteSaves.LogDumpType.GenericError);
    }
}
