// Stands in for Firebase Analytics (Firebase.Analytics): events and user properties are logged.
using System.Linq;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Name;
        internal readonly string Value;

        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>
        /// Only writes the event to the Unity log, where Firebase Analytics would queue it for
        /// upload.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            string text = parameters == null ? "" : string.Join(", ", parameters.Where(p => p != null).Select(p => p.Name + "=" + p.Value));
            Debug.Log("Firebase Analytics event " + name + " {" + text + "}");
        }

        public static void SetUserProperty(string name, string property)
        {
            Debug.Log("Firebase Analytics user property " + name + "=" + property);
        }
    }
}
