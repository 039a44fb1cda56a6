// Stand-in support for the PlayFab and Facebook services: answers their calls on a later frame, in the order made.
using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class ServiceQueue : MonoBehaviour
{
    static ServiceQueue runner;
    static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

    static ServiceQueue() { EngineHost.OnReset += () => { queue.Clear(); runner = null; }; }

    public static void Post(Action answer)
    {
        if (runner == null)
        {
            GameObject go = new GameObject("ServiceQueue");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<ServiceQueue>();
        }
        queue.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
    }

    void Update()
    {
        while (queue.Count > 0 && queue[0].Key < Time.frameCount)
        {
            Action answer = queue[0].Value;
            queue.RemoveAt(0);
            answer();
        }
    }
}
