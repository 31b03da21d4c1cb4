/*
 * Plays one clip through AudioManager each time the assigned editor tool reports a map data
 * update; both event arguments are ignored.
 */
using Taldatec.CoAdapt.Audio;
using Taldatec.CoAdapt.MapEditor.Tools;
using UnityEngine;

namespace Taldatec.CoAdapt
{
    public class ToolSFX : MonoBehaviour
    {
        [SerializeField] private EditorTool _tool;
        [SerializeField] private AudioClip _sfxClip;

        private void Start()
        {
            _tool.OnMapDataUpdated += (data, d) => AudioManager.Instance.PlaySound(_sfxClip);
        }
    } 
}
