/*
 * Extension methods let any MonoBehaviour call this.PostLog, PostWarning or PostError. Each passes
 * the component itself to Log, so the message gets the object's name and type as a prefix.
 */
using UnityEngine;

namespace Peldedex.Logs
{
    public static class MonoBehaviourExtension
    {
        [HideInCallstack]
        public static void PostLog(this MonoBehaviour beh, string log, params object[] vars)
        {
            Log.PostLog(beh, log, vars);
        }

        [HideInCallstack]
        public static void PostWarning(this MonoBehaviour beh, string log, params object[] vars)
        {
            Log.PostWarning(beh, log, vars);
        }

        [HideInCallstack]
        public static void PostError(this MonoBehaviour beh, string log, params object[] vars)
        {
            Log.PostError(beh, log, vars);
        }
    }
}
