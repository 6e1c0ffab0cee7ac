/*
 * Immutable pair of an AudioProfile and a creation time, both fixed in the constructor and exposed
 * only through read-only getters.
 */
using System;
using GardeRel.Data;

namespace GardeRel
{
    public class CustomAudioProfile
    {
        public AudioProfile AudioProfile { get { return _audioprofile; } }
        public DateTime CreationTime { get { return _creationtime; } }

        private AudioProfile _audioprofile;

        private DateTime _creationtime;

        public CustomAudioProfile(AudioProfile ap, DateTime CreationTime)
        {
            _audioprofile = ap;
            _creationtime = CreationTime;
        }
    }
}
