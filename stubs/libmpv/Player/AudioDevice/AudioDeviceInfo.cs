// Stand-in for libmpv's audio output device entry, written from the callers.
namespace libmpv.Player.AudioDevice
{
    public sealed class AudioDeviceInfo
    {
        public AudioDeviceInfo(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; }
        public string Description { get; }
    }
}
