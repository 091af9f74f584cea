// Stand-in for the Unity log viewer plug-in "Reporter": draws the recent log lines.
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
    private const int MaxLines = 10;

    private readonly Queue<string> lines = new Queue<string>();

    private void OnEnable() => Application.logMessageReceived += OnLogMessage;

    private void OnDisable() => Application.logMessageReceived -= OnLogMessage;

    private void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        lines.Enqueue(type == LogType.Log ? condition : type + ": " + condition);
        while (lines.Count > MaxLines)
        {
            lines.Dequeue();
        }
    }

    /// <summary>Draws the last log lines collected while enabled, oldest first.</summary>
    public void OnGUIDraw()
    {
        foreach (var line in lines)
        {
            GUILayout.Label(line);
        }
    }
}
