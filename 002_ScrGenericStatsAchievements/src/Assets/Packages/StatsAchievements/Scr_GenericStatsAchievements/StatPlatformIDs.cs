/*
 * Serializable pair of strings: an internal id and a Steam id.
 */
using UnityEngine;

namespace Peldedex.Achievements
{
    [System.Serializable]
    public class StatPlatformIDs
    {
        public string InternalID;
        public string SteamID;
    }
}
