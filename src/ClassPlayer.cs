/*
 * Wraps a WPFMediaKit MediaUriElement, taken from MainWindow, behind a playback API: load a
 * stream, play, pause, stop, seek by percentage, volume, time queries and video placement. Most
 * element accesses are marshalled through Application.Current.Dispatcher.Invoke, which runs them
 * on the UI thread and waits for them to finish. A string state moves from IDLE to LOAD when a
 * source is set, and to READY inside one-shot MediaOpened handlers. Pause and SeekPercentage read
 * that state and defer their work until the media has opened. Layout and aspect-ratio requests are
 * forwarded to MainWindow methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using WPFMediaKit.DirectShow.Controls;

namespace GarlaLin
{
    public class ClassPlayer
    {
        private MainWindow window;
        private ApplicationSettings settings;
        /// <summary>
        /// The single element every playback call acts on, fetched once from the window in the
        /// constructor.
        /// </summary>
        private MediaUriElement mediaPlayer;
        /// <summary>
        /// The last volume set through SetVolume, or taken from the settings; Mute leaves it
        /// untouched so that UnMute can restore it.
        /// </summary>
        protected double volume;
        /// <summary>
        /// Cached playing flag: IsPlaying refreshes it from the element, and Play, Pause and Stop
        /// overwrite it.
        /// </summary>
        protected bool isPlaying = false;
        protected bool isLoaded = false;
        protected bool setPauseFlag = false;
        /// <summary>
        /// Holds IDLE, LOAD or READY; while it is LOAD, Pause and SeekPercentage queue MediaOpened
        /// handlers instead of acting at once.
        /// </summary>
        public string state = "IDLE";

        /// <summary>
        /// Win32 keybd_event; GetCurrentTime uses it to send a key-up event for VKEY_F24.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);
        public const int KEYEVENTF_KEYUP = 0x2;
        public const int VKEY_F24 = 0x87;
        /// <summary>
        /// Identifies the newest Load that had no seek, so the MediaOpened handler of an older load
        /// can tell it has been superseded.
        /// </summary>
        protected int loadGeneration = 1;

        /// <summary>
        /// The window must already hold its settings and media element, because both are fetched
        /// here and the volume is copied once.
        /// </summary>
        public ClassPlayer(MainWindow window )
        {
            this.window = window;
            settings = window.GetApplicationSettings();
            mediaPlayer = window.GetMediaPlayer();
            volume = settings.Volume;
        }

        public bool Create(string stream, double seek)
        {
            return Load(stream, seek, false);
        }

        /// <summary>
        /// Sets the source, then either seeks before playing or pausing, or waits for MediaOpened
        /// to apply the requested play or pause state; it returns true in every case.
        /// </summary>
        public bool Load(string stream, double seek, bool setPause)
        {
            // This is set before the source changes, so any Pause or SeekPercentage issued during
            // loading is deferred to MediaOpened.
            state = "LOAD";
            Application.Current.Dispatcher.Invoke(new Action(() => {
                Console.WriteLine("(111111)");
                mediaPlayer.Source = new UriEncoded(stream);
            }));
            if (0 != seek)
            {
                // Because onReady is true, the seek runs in a MediaOpened handler, so GetDuration
                // is read only once the media has opened.
                SeekPercentage(seek, true);
                // With state still LOAD, Pause only queues a handler, whereas Play starts the
                // element immediately.
                if (setPause)
                {
                    Pause();
                }
                else
                {
                    Play();
                }
                Console.WriteLine("(3333)");
            }
            else {
                loadGeneration++;
                // The counter wraps to 0 after 1,000,000; only equality with captured values
                // matters, so the wrap is harmless.
                if (loadGeneration > 1000000) { loadGeneration = 0; }
                int generation = loadGeneration;
                RoutedEventHandler handler = null;
                handler = new RoutedEventHandler((object sender, RoutedEventArgs e) =>
                {
                    Console.WriteLine("(2222 + )" + loadGeneration+"."+generation);
                    // For example, if two loads run before the first opens, their handlers capture
                    // 2 and 3; the counter is then 3, so only the second handler sets READY and
                    // plays or pauses.
                    if (generation == loadGeneration)
                    {
                        state = "READY";
                        if (setPause)
                        {
                            Pause();
                        }
                        else
                        {
                            Play();
                        }
                    }
                    // Every handler unsubscribes itself, including stale ones, so no handler fires
                    // on a later open.
                    mediaPlayer.MediaOpened -= handler;
                });
                mediaPlayer.MediaOpened += handler;
                // Playback starts at once; the handler then applies Play or Pause again after the
                // media opens.
                Play();
            }
            return true;
        }

        protected void MediaOpened_Handler(object sender, RoutedEventArgs e)
        {
            state = "READY";
            if (setPauseFlag)
            {
                Pause();
            }
            else
            {
                Play();
            }

            if (isLoaded)
            {
                Play();
            }
        }

        public bool Is()
        {
            return true;
        }

        /// <summary>
        /// Moves to a percentage (0–100) of the duration, truncated to whole seconds, and keeps the
        /// play/pause state the element had before the move.
        /// </summary>
        public void SeekPercentage(double percent, bool onReady = false)
        {
            // While loading, or when asked, the seek is deferred to the next MediaOpened, and that
            // handler also sets READY.
            if (onReady || (state == "LOAD"))
            {
                RoutedEventHandler handler = null;
                handler = new RoutedEventHandler((object sender, RoutedEventArgs e) =>
                {
                    state = "READY";
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            bool wasPlaying = IsPlaying();
                            // For example, with a 90 s duration and percent 33, the result is 0.9
                            // × 33 = 29.7, which truncates to 29 s, or 290,000,000 ticks.
                            mediaPlayer.MediaPosition = (long)((GetDuration() / 100) * percent) * TimeSpan.TicksPerSecond;
                            mediaPlayer.Play();
                            // Play is needed to render the new frame; the playback state is read
                            // from the element before it, and if it was not playing, Pause
                            // restores the stopped state.
                            if (!wasPlaying) Pause();
                        }
                        catch (Exception) { }

                    });
                    mediaPlayer.MediaOpened -= handler;
                });
                mediaPlayer.MediaOpened += handler;
            }
            else
            {
                // With the media already open, the seek runs immediately; an exception from Play
                // is ignored, and Pause still runs when the element was not playing.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    bool wasPlaying = IsPlaying();
                    mediaPlayer.MediaPosition = (long)((GetDuration() / 100) * percent) * TimeSpan.TicksPerSecond;
                    try { mediaPlayer.Play(); } catch (Exception) { }
                    if (!wasPlaying) Pause();
                });
            }
        }

        /// <summary>
        /// Only the element's volume is zeroed, so the stored volume remains available to UnMute.
        /// </summary>
        public void Mute()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                mediaPlayer.Volume = 0;
            }));
        }

        public void UnMute()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                mediaPlayer.Volume = volume;
            }));
        }

        /// <summary>
        /// The element's flag is read on the UI thread and cached in isPlaying before it is
        /// returned.
        /// </summary>
        public bool IsPlaying()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                isPlaying = mediaPlayer.IsPlaying;
            }));
            return isPlaying;
        }

        /// <summary>
        /// This pauses the element rather than resetting it, so the position is kept.
        /// </summary>
        public void Stop()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                mediaPlayer.Pause();
            }));
            isPlaying = false;
        }

        public void Play()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                mediaPlayer.Play();
            }));
            isPlaying = true;
        }

        /// <summary>
        /// While loading, the pause is queued for MediaOpened and applied there only if the element
        /// is playing by then; otherwise the element is paused at once.
        /// </summary>
        public void Pause()
        {
            if (state == "LOAD")
            {
                RoutedEventHandler handler = null;
                handler = new RoutedEventHandler((object sender, RoutedEventArgs e) =>
                {
                    state = "READY";
                    if (IsPlaying())
                    {
                        mediaPlayer.Pause();
                        isPlaying = false;
                    }
                    mediaPlayer.MediaOpened -= handler;
                });
                mediaPlayer.MediaOpened += handler;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    mediaPlayer.Pause();
                }));
            }
            // The flag is cleared immediately, even when the actual pause is deferred.
            isPlaying = false;
        }

        /// <summary>
        /// Fixed maximum of 1.0; ClassSystem multiplies it by 100 for its percentage scale.
        /// </summary>
        public double VolumeGetMax()
        {
            return 1.0;
        }

        /// <summary>
        /// The value is stored before it is applied, and it is returned unchanged.
        /// </summary>
        public double SetVolume(double volume)
        {
            this.volume = volume;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                mediaPlayer.Volume = volume;
            }));
            return this.volume;
        }

        public double GetVolume()
        {
            return volume;
        }

        /// <summary>
        /// Returns the duration in seconds, or -1 if the dispatcher call throws.
        /// </summary>
        public double GetDuration()
        {
            double duration = -1;
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    duration = mediaPlayer.MediaDuration / TimeSpan.TicksPerSecond;
                }));
            }
            catch (Exception) { }
            return duration;
        }

        /// <summary>
        /// Returns the position in seconds, or -1 on failure; when the position differs from the
        /// previous call, a VKEY_F24 key-up is sent.
        /// </summary>
        public double GetCurrentTime()
        {
            double time = -1;
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    time = mediaPlayer.MediaPosition / TimeSpan.TicksPerSecond;
                }));
                if (lastCurrentTime != time)
                {
                    keybd_event(ClassPlayer.VKEY_F24, 0, KEYEVENTF_KEYUP, 0);
                }
                lastCurrentTime = time;
            }
            catch (Exception) { }
            return time;
        }

        public double lastCurrentTime = 0;
        /// <summary>
        /// When x + y + w + h is 0 or less, the player fills the window behind the browser;
        /// otherwise it becomes a preview placed above the browser.
        /// </summary>
        public bool SetPositionPlayer(double x, double y, double w, double h)
        {
            if ((x + y + w + h) <= 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    window.SetPreviewVideoMode(false);
                    Canvas.SetZIndex(window.browser, 2);
                    Canvas.SetZIndex(window.mediaPlayer, 1);
                    Canvas.SetLeft(window.mediaPlayer, 0);
                    Canvas.SetTop(window.mediaPlayer, 0);
                    Canvas.SetRight(window.mediaPlayer, 0);
                    Canvas.SetBottom(window.mediaPlayer, 0);
                    double width = window.Window_GetWidth();
                    double height = window.Window_GetHeight();

                    // The height is derived from the width using the factor from
                    // MainWindow.Nearest, then truncated to an integer.
                    height = (int)(MainWindow.Nearest(height, width) * width);
                    window.mediaPlayer.HorizontalAlignment = HorizontalAlignment.Center;
                    window.mediaPlayer.VerticalAlignment = VerticalAlignment.Center;
                    window.mediaPlayer.MaxWidth = width;
                    window.mediaPlayer.MaxHeight = height;

                    window.SetVideoLeft(0);
                    window.SetVideoTop(0);
                    window.SetVideoWidth(width);
                    window.SetVideoHeight(height);
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    window.SetPreviewVideoMode(true);
                    Canvas.SetZIndex(window.mediaPlayer, 2);
                    Canvas.SetZIndex(window.browser, 1);
                    Canvas.SetLeft(window.mediaPlayer, x);
                    Canvas.SetTop(window.mediaPlayer, y);
                    // Here w and h act as the right and bottom edge coordinates: in a 1920-wide
                    // window, w = 500 leaves a right margin of 1420.
                    Canvas.SetRight(window.mediaPlayer, window.Window_GetWidth() - w);
                    Canvas.SetBottom(window.mediaPlayer, window.Window_GetHeight() - h);
                    window.mediaPlayer.HorizontalAlignment = HorizontalAlignment.Center;
                    window.mediaPlayer.VerticalAlignment = VerticalAlignment.Center;
                    window.mediaPlayer.MaxWidth = w;
                    window.mediaPlayer.MaxHeight = h;
                    window.SetVideoLeft(x);
                    window.SetVideoTop(y);
                    // Because w and h are edges, the size is the difference between them; for
                    // example, x = 100 and w = 500 give a width of 400.
                    window.SetVideoWidth(w - x);
                    window.SetVideoHeight(h - y);
                }));
            }
            return true;
        }

        public string BufferLength()
        {
            return "???";
        }

        /// <summary>
        /// Only "4:3" selects 4:3; any other string, including null, falls through to 16:9, and
        /// both cases trigger AspectResize.
        /// </summary>
        public void Size(string aspectRatio = "16:9")
        {
            switch (aspectRatio)
            {
                case "4:3":
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        window.SetAspectRatio("4:3");
                        window.AspectResize();
                    }));
                    break;
                default:
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        window.SetAspectRatio("16:9");
                        window.AspectResize();
                    }));
                    break;
            }
        }
    }
}
