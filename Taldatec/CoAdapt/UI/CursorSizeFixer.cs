/*
 * Replaces the cursor on Awake with cursorTex drawn in software, with the hotspot at the texture's
 * top-left corner.
 */
using UnityEngine;

namespace Taldatec.CoAdapt.UI
{
    public class CursorSizeFixer : MonoBehaviour
    {
        public Texture2D cursorTex;

        void Awake()
        {
            Cursor.SetCursor(cursorTex, Vector2.zero, CursorMode.ForceSoftware);
        }


    }
}
