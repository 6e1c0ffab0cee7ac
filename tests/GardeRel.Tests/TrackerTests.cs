/*
 * Tests Tracker's sending limits and its Disable call against ControlClass, whose static Sent list
 * records what was sent and whose static Enabled flag switches sending. Both are shared by every
 * Tracker, so each test turns sending on and clears the list before it starts.
 */
using System.Linq;
using AnalyticsService;
using AnalyticsTrackerLib;
using Xunit;

namespace GardeRel.Tests
{
    public class TrackerTests
    {
        /// <summary>
        /// Counts the recorded sends whose Key is the action's text.
        /// </summary>
        static int SentCount(string action) => ControlClass.Sent.Count(s => s.Key == action);

        [Fact]
        public void PerActionAndGlobalLimitsStopSends()
        {
            ControlClass.Enabled = true;
            ControlClass.Sent.Clear();
            var tracker = new Tracker();

            for (int i = 0; i < 5; i++)
                tracker.SendAction(Tracker.Action.SelectAudioProfile, i);
            // Five attempts are recorded as only three, the per-action limit for this action.
            Assert.Equal(3, SentCount("select audio profile"));

            for (int i = 0; i < 60; i++)
                tracker.SendAction(Tracker.Action.OpenAudio);
            // With the earlier 3, sixty more attempts stop at 50 sends in total, the global limit.
            Assert.Equal(50, ControlClass.Sent.Count);
        }

        [Fact]
        public void DisableStopsSends()
        {
            ControlClass.Enabled = true;
            ControlClass.Sent.Clear();
            var tracker = new Tracker();
            tracker.Disable();
            tracker.SendAction(Tracker.Action.OpenAudio);
            Assert.Empty(ControlClass.Sent);
            // A new Tracker also reports analytics disabled, so Disable outlasts the instance that
            // called it.
            Assert.False(new Tracker().AnalyticsEnabled);
            // Sending is turned back on so the shared state does not disable later tests.
            ControlClass.Enabled = true;
        }
    }
}
