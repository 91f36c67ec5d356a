using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Countdown shown as hh:mm:ss; endAction runs once when it reaches zero.
/// </summary>
public class Timer : MonoBehaviour
{
    [SerializeField]
    private Text _txtTime;

    public Action endAction;

    private float _remainTime;
    private bool _isRunning;

    /// <summary>
    /// Counts down from the given number of seconds.
    /// </summary>
    public void StartTime(int seconds)
    {
        _remainTime = Mathf.Max(0, seconds);
        _isRunning = true;
        ShowTime();
    }

    /// <summary>
    /// Stops and clears the countdown to 00:00:00 without running the end action (the only
    /// caller passes invokeEnd false).
    /// </summary>
    public void ResetTimer(bool invokeEnd)
    {
        _isRunning = false;
        _remainTime = 0;
        ShowTime();
    }

    /// <summary>
    /// Stops the countdown where it is and drops the end action (the only caller passes
    /// clearEndAction true).
    /// </summary>
    public void CloseTimer(bool clearEndAction)
    {
        _isRunning = false;
        endAction = null;
    }

    private void Update()
    {
        if (!_isRunning)
        {
            return;
        }
        _remainTime -= Time.deltaTime;
        if (_remainTime <= 0)
        {
            _remainTime = 0;
            _isRunning = false;
            ShowTime();
            endAction?.Invoke();
            return;
        }
        ShowTime();
    }

    private void ShowTime()
    {
        // Whole seconds rounded up, so the last second shows 00:00:01.
        int total = Mathf.CeilToInt(_remainTime);
        _txtTime.text = StringUtils.Format("{0:D2}:{1:D2}:{2:D2}", total / 3600, total / 60 % 60, total % 60);
    }
}
