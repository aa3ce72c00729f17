// Stands in for Firebase.Extensions (the Firebase SDK's task extensions): ContinueWithOnMainThread runs the
// continuation on Unity's main thread, here the engine's frame thread at a later frame, as plain ContinueWith does here.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation) =>
            task.ContinueWith(continuation, Engine.Scheduler);
    }
}
