using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace Scripts
{
    /// <summary>
    /// Runs actions handed over from any thread on the main thread, in the order they arrived.
    /// </summary>
    public class Dispatcher : MonoBehaviour
    {
        // Created with the component, so Invoke works before its Awake (e.g. from
        // LauncherManager.Awake).
        private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

        public void Invoke(Action action)
        {
            _actions.Enqueue(action);
        }

        private void Update()
        {
            while (_actions.TryDequeue(out Action action))
            {
                // One failing action is logged and the rest of the queue still runs.
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
