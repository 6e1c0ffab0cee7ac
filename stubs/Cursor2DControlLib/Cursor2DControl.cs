// Stand-in for the audio driver's sound tracker cursor service (a COM library of the driver, not rebuilt here).
// Plain in-memory: it only keeps the sound tracker's on/off shortcut, one for the whole process; the overlay
// stand-in (RadarControlLib) sets the same one.
namespace Cursor2DControlLib
{
    public interface ICursor2DControl
    {
        void GetStateShortcut(out uint uShortcut);
        void SetStateShortcut(uint uShortcut);
    }

    public interface Cursor2DControl : ICursor2DControl { }

    public class Cursor2DControlClass : Cursor2DControl
    {
        static uint s_stateShortcut;

        public void GetStateShortcut(out uint uShortcut) { uShortcut = s_stateShortcut; }

        public void SetStateShortcut(uint uShortcut) { s_stateShortcut = uShortcut; }
    }
}
