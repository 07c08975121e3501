/*
 * Names the menu sound cues and declares a provider that exposes an audio manager and maps each
 * cue to an int.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Libs.UI.Stack
{
    public enum MenuSound
    {
        Select,
        Move,
        Out,
    }

    public interface ISoundManager
    {
        Libs.Services.Audio.AudioMgr AudioMgr { get; }
        int GetMenuSound(MenuSound sound);
    }
}
