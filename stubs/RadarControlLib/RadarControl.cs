// Stand-in for the audio driver's sound tracker overlay renderer (a COM library of the driver, not rebuilt here).
// Plain in-memory: it keeps the overlay's settings, one set for the whole process, and draws nothing.
// Its on/off shortcut is the one the cursor service stand-in keeps (Cursor2DControlLib): one setting of the driver.
// Reset restores the defaults below: the callers do not show the format of the XML file they name.
// RadarControl carries CoClass like a tlbimp interface, since its caller writes `new RadarControl()`.
using System.Runtime.InteropServices;
using Cursor2DControlLib;

namespace RadarControlLib
{
    public interface IRadarControl
    {
        void Reset(string xmlFile);
        void GetState(out bool bState);
        void SetState(bool bState);
        void GetScale(out float scale);
        void SetScale(float scale);
        void GetBackgroundAlpha(out float alpha);
        void SetBackgroundAlpha(float alpha);
        void GetPosition(out float x, out float y);
        void SetPosition(float x, float y);
        void SetStateShortcut(uint uShortcut);
        void GetCursorColor(out uint argb);
        void SetCursorColor(uint argb);
    }

    [ComImport, Guid("3F6A2C1E-8B47-4D95-A0E3-5C7D19B2F468"), CoClass(typeof(RadarControlClass))]
    public interface RadarControl : IRadarControl { }

    public class RadarControlClass : RadarControl
    {
        // Off, middle of the 0.12 to 0.28 scale range, opaque, centred (position runs -1 to 1).
        const bool DefaultState = false;
        const float DefaultScale = 0.2f;
        const float DefaultAlpha = 1f;
        const uint DefaultCursorColor = 0xFFFF00FF; // magenta, as 0xAARRGGBB
        const uint DefaultStateShortcut = 5480610; // Ctrl+Shift+S, the default SoundTrackerConfig writes

        static bool s_state = DefaultState;
        static float s_scale = DefaultScale;
        static float s_alpha = DefaultAlpha;
        static float s_x, s_y;
        static uint s_cursorColor = DefaultCursorColor;

        public void Reset(string xmlFile)
        {
            s_state = DefaultState;
            s_scale = DefaultScale;
            s_alpha = DefaultAlpha;
            s_x = 0;
            s_y = 0;
            s_cursorColor = DefaultCursorColor;
            SetStateShortcut(DefaultStateShortcut);
        }

        public void GetState(out bool bState) { bState = s_state; }

        public void SetState(bool bState) { s_state = bState; }

        public void GetScale(out float scale) { scale = s_scale; }

        public void SetScale(float scale) { s_scale = scale; }

        public void GetBackgroundAlpha(out float alpha) { alpha = s_alpha; }

        public void SetBackgroundAlpha(float alpha) { s_alpha = alpha; }

        public void GetPosition(out float x, out float y) { x = s_x; y = s_y; }

        public void SetPosition(float x, float y) { s_x = x; s_y = y; }

        public void SetStateShortcut(uint uShortcut) { new Cursor2DControlClass().SetStateShortcut(uShortcut); }

        public void GetCursorColor(out uint argb) { argb = s_cursorColor; }

        public void SetCursorColor(uint argb) { s_cursorColor = argb; }
    }
}
