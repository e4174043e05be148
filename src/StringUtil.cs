/// <summary>
/// String helpers for the HUD and the objectives.
/// </summary>
public static class StringUtil
{
    /// <summary>
    /// Shows whole seconds as clock fields joined by ':', each zero-padded to digits: with digits 2,
    /// 65 gives "01:05" and 0 gives "00:00". Hours appear only when there are any, so 3725 gives
    /// "01:02:05", or "62:05" when showHours is false. Without showMinutes only the seconds are
    /// shown, e.g. "65". Negative values are not handled: callers put the sign in front of the
    /// absolute value.
    /// </summary>
    public static string FormatTime(int seconds, int digits, bool showMinutes = true, bool showHours = true)
    {
        string format = "D" + digits;
        if (!showMinutes)
        {
            return seconds.ToString(format);
        }

        int minutes = seconds / 60;
        int secs = seconds % 60;
        if (showHours && minutes >= 60)
        {
            return string.Format("{0}:{1}:{2}", (minutes / 60).ToString(format), (minutes % 60).ToString(format), secs.ToString(format));
        }
        return string.Format("{0}:{1}", minutes.ToString(format), secs.ToString(format));
    }
}
