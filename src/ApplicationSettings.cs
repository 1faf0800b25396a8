/*
 * Holds the player's startup options as plain mutable properties: volume (default 1) plus
 * fullscreen, mute, close-without-codecs and test-media flags, all four false by default.
 * ClassPlayer reads Volume once in its constructor, and ClassSystem reads Fullscreen in its
 * constructor.
 */
namespace GarlaLin
{
    public class ApplicationSettings
    {
        protected double _volume = 1;
        protected bool _fullscreen = false;
        protected bool _mute = false;
        protected bool _closeWithoutCodecs = false;
        protected bool _testMedia = false;

        public ApplicationSettings()
        {
        }

        public bool CloseWithoutCodecs { get { return _closeWithoutCodecs; } set { _closeWithoutCodecs = value; } }
        public bool Fullscreen { get { return _fullscreen; } set { _fullscreen = value; } }
        public bool Mute { get { return _mute; } set { _mute = value; } }
        public bool TestMedia { get { return _testMedia; } set { _testMedia = value; } }
        public double Volume { get { return _volume; } set { _volume = value; } }
    }
}
