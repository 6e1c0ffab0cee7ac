// Stand-in for the audio driver's audio visualizer renderer (a COM library of the driver drawing into a Direct3D surface, not rebuilt here).
// Plain: there is no Direct3D surface to hand out, so GetRenderTarget gives 0 (no surface, and the
// caller starts no drawing) and Render draws nothing.
namespace AudioVisualizerCOMDllLib
{
    public interface IAudioVisualizerCOM
    {
        void SetMMDevice(string deviceId);
        void GetRenderTarget(int width, int height, out int surface);
        void Render();
    }

    public interface AudioVisualizerCOM : IAudioVisualizerCOM { }

    public class AudioVisualizerCOMClass : AudioVisualizerCOM
    {
        public void SetMMDevice(string deviceId) { }

        public void GetRenderTarget(int width, int height, out int surface) { surface = 0; }

        public void Render() { }
    }
}
