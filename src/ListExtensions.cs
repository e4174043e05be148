using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extension methods for List.
/// </summary>
public static class ListExtensions
{
    /// <summary>
    /// Shuffles the list in place (Fisher-Yates): each slot from the front takes a random element
    /// from itself to the end, so every order is equally likely. The int Random.Range excludes its
    /// max.
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = 0; i < list.Count - 1; ++i)
        {
            int j = Random.Range(i, list.Count);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }
}
