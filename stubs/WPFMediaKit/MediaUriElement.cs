// Stand-in for WPFMediaKit, the DirectShow video element, which the NuGet registry here does not
// serve. It is a renderer and a device and is not rebuilt: it decodes and shows nothing, and holds
// only the members that GarlaLin uses. A new Source opens at once, as an opened file would.
using System;
using System.Windows;
using System.Windows.Media;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
    public enum MediaState
    {
        Stop
    }

    public class MediaFailedEventArgs : EventArgs
    {
    }
}

namespace WPFMediaKit.DirectShow.Controls
{
    public class MediaUriElement : FrameworkElement
    {
        private Uri source;
        private long mediaPosition;

        public event RoutedEventHandler MediaOpened;
        public event EventHandler MediaPositionChanged;
#pragma warning disable 67 // nothing is decoded, so nothing fails
        public event EventHandler<MediaFailedEventArgs> MediaFailed;
#pragma warning restore 67

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                // Raised afterwards through the dispatcher, so a handler added just after this
                // assignment still hears it.
                Dispatcher.BeginInvoke(new Action(() => MediaOpened?.Invoke(this, new RoutedEventArgs())));
            }
        }

        public double Volume { get; set; }
        public bool IsPlaying { get; private set; }
        public long MediaPosition
        {
            get { return mediaPosition; }
            set
            {
                if (mediaPosition != value)
                {
                    mediaPosition = value;
                    MediaPositionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public long MediaDuration { get; }
        public MediaState UnloadedBehavior { get; set; }
        public Stretch Stretch { get; set; }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Close()
        {
            IsPlaying = false;
        }
    }
}
