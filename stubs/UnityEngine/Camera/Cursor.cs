// Stand-in for UnityEngine.Cursor and CursorMode (Unity is not available here): there is no pointer to draw, so
// setting the cursor changes nothing.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto,
        ForceSoftware
    }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
