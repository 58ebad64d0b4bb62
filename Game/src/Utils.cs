using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared helpers: screen and canvas geometry, time-span texts, text cleaning and list shuffling.
/// </summary>
public static class Utils
{
    public static bool localized;

    /// <summary>
    /// Scales target (a page's back, laid out for the scaler's reference resolution) so that it covers a screen of the camera's aspect ratio.
    /// </summary>
    public static void ScaleForActualAspectRatio(CanvasScaler canvasScaler, Camera camera, Transform target)
    {
        if (canvasScaler == null || camera == null || target == null)
        {
            return;
        }
        Vector2 reference = canvasScaler.referenceResolution;
        float referenceAspect = reference.x / reference.y;
        float scale = Mathf.Max(camera.aspect / referenceAspect, referenceAspect / camera.aspect);
        target.localScale = new Vector3(scale, scale, 1f);
    }

    /// <summary>
    /// The point of the canvas that shows worldPosition as the world camera sees it (both cameras orthographic).
    /// </summary>
    public static Vector3 GetPointOnCanvas(this Vector3 worldPosition, Camera worldCamera, Camera uiCamera, Canvas canvas)
    {
        if (worldCamera == null || uiCamera == null)
        {
            return worldPosition;
        }
        Vector3 fromWorldCamera = worldPosition - worldCamera.transform.position;
        float viewportX = fromWorldCamera.x / (2f * worldCamera.orthographicSize * worldCamera.aspect);
        float viewportY = fromWorldCamera.y / (2f * worldCamera.orthographicSize);
        Vector3 uiCenter = uiCamera.transform.position;
        float z = canvas != null ? canvas.transform.position.z : uiCenter.z;
        return new Vector3(uiCenter.x + viewportX * 2f * uiCamera.orthographicSize * uiCamera.aspect,
                           uiCenter.y + viewportY * 2f * uiCamera.orthographicSize, z);
    }

    /// <summary>
    /// Eased progress from 0 to 1 over duration: slow at first, then faster.
    /// </summary>
    public static float GetAcceleratedValue(float elapsed, float duration)
    {
        float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
        return t * t;
    }

    public static void LocalizeTimeSpan(TimeSpan timeSpan, ref Localizator localizator)
    {
        if (localizator == null)
        {
            return;
        }
        localizator.key = LocalizationKeyTimeSpan(timeSpan);
        localizator.Localize(LocalizationParamTimeSpan(timeSpan));
    }

    /// <summary>
    /// The key of the two largest units the span holds: days and hours, hours and minutes, minutes and seconds, or seconds.
    /// </summary>
    public static string LocalizationKeyTimeSpan(TimeSpan timeSpan)
    {
        if (timeSpan.TotalDays >= 1)
        {
            return "time_span_days";
        }
        if (timeSpan.TotalHours >= 1)
        {
            return "time_span_hours";
        }
        if (timeSpan.TotalMinutes >= 1)
        {
            return "time_span_minutes";
        }
        return "time_span_seconds";
    }

    /// <summary>
    /// The values for the key of LocalizationKeyTimeSpan; a negative span counts as zero seconds.
    /// </summary>
    public static object[] LocalizationParamTimeSpan(TimeSpan timeSpan)
    {
        if (timeSpan.TotalDays >= 1)
        {
            return new object[] { (int)timeSpan.TotalDays, timeSpan.Hours };
        }
        if (timeSpan.TotalHours >= 1)
        {
            return new object[] { timeSpan.Hours, timeSpan.Minutes };
        }
        if (timeSpan.TotalMinutes >= 1)
        {
            return new object[] { timeSpan.Minutes, timeSpan.Seconds };
        }
        return new object[] { Math.Max(0, timeSpan.Seconds) };
    }

    /// <summary>
    /// Keeps what the game's font shows: letters, digits, punctuation and symbols; any white space (line breaks and tabs too)
    /// becomes ' '; other control characters, emoji and other pictographs are dropped.
    /// </summary>
    public static string ValidateString(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        StringBuilder result = new StringBuilder(text.Length);
        foreach (char c in text)
        {
            if (char.IsWhiteSpace(c))
            {
                result.Append(' ');
                continue;
            }
            switch (char.GetUnicodeCategory(c))
            {
                case UnicodeCategory.Control:
                case UnicodeCategory.Format:
                case UnicodeCategory.Surrogate:
                case UnicodeCategory.PrivateUse:
                case UnicodeCategory.OtherSymbol:
                case UnicodeCategory.OtherNotAssigned:
                    break;
                default:
                    result.Append(c);
                    break;
            }
        }
        return result.ToString();
    }

    public static void RandomListShuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; --i)
        {
            int j = System.Random.Shared.Next(i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }
}
