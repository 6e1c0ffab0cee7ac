using AudioLaunchpadCOMDllLib;
using System.Collections.Generic;

namespace GardeRel.Data
{
    /// <summary>
    /// One switchable setup. The constructor adds AudioPadCount pads whose IDs equal their list
    /// index.
    /// </summary>
    public class LaunchpadConfig
    {
        /// <summary>
        /// Pad Count
        /// </summary>
        private const uint AudioPadCount = 6;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Config ID</param>
        public LaunchpadConfig(uint id, AudioLaunchpadCOM controller)
        {
            ID = id;

            PadList = new List<AudioPad>();
            for (uint i = 0; i < AudioPadCount; ++i)
            {
                PadList.Add(new AudioPad(i, this, controller));
            }
        }

        /// <summary>
        /// Gets a value indicating ID.
        /// </summary>
        public uint ID { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating PadList.
        /// </summary>
        public List<AudioPad> PadList { get; set; }

        public override string ToString()
        {
            return "Config " + ID;
        }

        #region Public API
        /// <summary>
        /// Get AudioPad
        /// </summary>
        /// <param name="id">AudioPad index(0~5)</param>
        /// <returns>AudioPad specified by id</returns>
        public AudioPad GetPad(int id)
        {
            // id must be 0 to 5. Any other value throws from the list indexer.
            return PadList[id];
        }
        #endregion
    }
}
