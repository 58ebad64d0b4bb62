using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared helpers: screen and canvas geometry, time-span texts, text cleaning and list shuffling.
/// </summary>
public static class Utils
{
    public static bool localized;

    public static void ScaleForActualAspectRatio(CanvasScaler canvasScaler, Camera camera, Transform target)
    {
        throw new NotImplementedException();
    }

    public static Vector3 GetPointOnCanvas(this Vector3 worldPosition, Camera worldCamera, Camera uiCamera, Canvas canvas)
    {
        throw new NotImplementedException();
    }

    public static float GetAcceleratedValue(float elapsed, float duration)
    {
        throw new NotImplementedException();
    }

    public static void LocalizeTimeSpan(TimeSpan timeSpan, ref Localizator localizator)
    {
        throw new NotImplementedException();
    }

    public static string LocalizationKeyTimeSpan(TimeSpan timeSpan)
    {
        throw new NotImplementedException();
    }

    public static object[] LocalizationParamTimeSpan(TimeSpan timeSpan)
    {
        throw new NotImplementedException();
    }

    public static string ValidateString(string text)
    {
        throw new NotImplementedException();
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
