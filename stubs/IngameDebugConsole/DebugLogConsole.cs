// Stand-in for the In-game Debug Console asset (IngameDebugConsole): its command input is an
// InputField named "DebugConsole"; a submitted line runs the registered command of that name.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace IngameDebugConsole
{
    public static class DebugLogManager
    {
        // The console takes commands only while this is on.
        public static bool EnableKeyboardShortCut;
    }

    public static class DebugLogConsole
    {
        static readonly Dictionary<string, KeyValuePair<MethodInfo, object>> Commands = new Dictionary<string, KeyValuePair<MethodInfo, object>>();
        static InputField _input;

        public static void AddCommandInstance(string command, string description, string methodName, object instance)
        {
            MethodInfo method = instance.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
            {
                Debug.LogError("Debug console: no method " + methodName + " for command " + command);
                return;
            }
            Commands[command] = new KeyValuePair<MethodInfo, object>(method, instance);
            if (_input == null)
            {
                _input = new GameObject("DebugConsole").AddComponent<InputField>();
                _input.onEndEdit.AddListener(ExecuteCommand);
            }
        }

        static void ExecuteCommand(string line)
        {
            string command = line.Trim();
            if (command.Length == 0)
            {
                return;
            }
            if (!DebugLogManager.EnableKeyboardShortCut)
            {
                Debug.LogWarning("Debug console is disabled: " + command + " ignored");
                return;
            }
            if (!Commands.TryGetValue(command, out var entry))
            {
                Debug.LogWarning("Debug console: unknown command " + command);
                return;
            }
            Debug.Log("Debug console: " + command);
            try
            {
                // The whole trimmed line is the command name and the method runs with no
                // arguments, whereas the asset splits the line and parses the following words as
                // the command's parameters.
                entry.Key.Invoke(entry.Value, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError("Debug console: " + command + " failed: " + e.InnerException);
            }
        }
    }
}
