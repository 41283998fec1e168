// The boot scene, as Unity would load it first: the game's persistent objects with their serialized fields set.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Host
{
    public static class BootScene
    {
        public const string MoveAction = "Player/Move";

        public static void Build()
        {
            using (StandIn.Engine.BuildingScene())
            {
                var eventSystem = new GameObject("EventSystem");
                eventSystem.AddComponent<EventSystem>();
                Object.DontDestroyOnLoad(eventSystem);
            }
        }
    }
}
