using System.Collections.Generic;
using UnityEngine;

public static class ExtensionUtils
{
    /// <summary>
    /// Shuffles a list or an array in place.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    public static void SetLayerRecursively(this GameObject go, int layer)
    {
        go.layer = layer;
        for (int i = 0; i < go.transform.childCount; i++)
        {
            go.transform.GetChild(i).gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// The suffix shown beside the number: 1 gives "st", 2 "nd", 3 "rd", 11 to 13 and the rest "th".
    /// </summary>
    public static string ToOrdinal(this int number)
    {
        if (number % 100 >= 11 && number % 100 <= 13)
            return "th";
        switch (number % 10)
        {
            case 1:
                return "st";
            case 2:
                return "nd";
            case 3:
                return "rd";
            default:
                return "th";
        }
    }
}
