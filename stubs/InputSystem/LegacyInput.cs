// Stand-in for Unity's legacy Input and Cursor (UnityEngine): the mouse that the host moves and presses
// (StandIn.InputDevices), and the cursor settings kept as set.
namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Input
    {
        public static Vector3 mousePosition => StandIn.InputDevices.MousePosition;
        public static bool GetMouseButton(int button) => StandIn.InputDevices.MouseButton(button);
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            StandIn.InputDevices.CursorTexture = texture;
            StandIn.InputDevices.CursorHotspot = hotspot;
            StandIn.InputDevices.CursorMode = cursorMode;
        }
    }
}
