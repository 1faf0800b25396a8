/*
 * Exposes window-level controls on top of MainWindow and its ClassPlayer: fullscreen toggling, an
 * app version string, and volume as integer percentages. Window and volume operations run through
 * Application.Current.Dispatcher.Invoke. Volume calls convert between percentages and
 * ClassPlayer's double volume by dividing or multiplying by 100 and rounding. The constructor
 * enters fullscreen at once when the settings ask for it.
 */
using System;
using System.Windows;

namespace GarlaLin
{
    public class ClassSystem
    {
        private MainWindow window;
        private ApplicationSettings settings;
        /// <summary>
        /// Percentage volume; it starts at 0 until VolumeGet or VolumeSet assigns it, and
        /// VolumeChange reapplies whatever value it holds.
        /// </summary>
        protected int volume;
        protected string _verzeAPK = "1.0.1";

        public ClassSystem(MainWindow window)
        {
            this.window = window;
            settings = this.window.GetApplicationSettings();
            Application.Current.Dispatcher.Invoke(new Action(() => {
                if (settings.Fullscreen)
                {
                    ToggleFullScreen();
                }
            }));
        }

        public string VerzeAPK()
        {
            return _verzeAPK;
        }

        /// <summary>
        /// Forwards to ToggleFullScreen.
        /// </summary>
        public void ToogleFullScreen()
        {
            ToggleFullScreen();
        }

        public void ToggleFullScreen()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                // Entering fullscreen switches to Normal before removing the border and maximizing
                // again; leaving restores the bordered Normal window without re-maximizing.
                if (window.WindowState != WindowState.Maximized)
                {
                    window.Visibility = Visibility.Collapsed; //Trick to make sure the window is able to resize
                    window.Topmost = true;
                    window.WindowState = WindowState.Normal;
                    window.WindowStyle = WindowStyle.None;
                    window.WindowState = WindowState.Maximized;
                    window.Visibility = Visibility.Visible;
                }
                else {
                    window.Visibility = Visibility.Collapsed;
                    window.Topmost = false;
                    window.WindowState = WindowState.Normal;
                    window.WindowStyle = WindowStyle.SingleBorderWindow;
                    window.Visibility = Visibility.Visible;
                }
            }));
        }

        public int VolumeGet()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                // For example, a player volume of 0.456 becomes 46.
                volume = (int)Math.Round(window.GetClassPlayer().GetVolume() * 100);
            }));
            return volume;
        }

        public void VolumeSet(int volume)
        {
            this.volume = volume;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                // The requested value is replaced by the one ClassPlayer echoes back, rounded to a
                // percentage.
                this.volume = (int)Math.Round(window.GetClassPlayer().SetVolume((double)volume / 100) * 100);
            }));
        }

        public void VolumeChange()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                volume = (int)Math.Round(window.GetClassPlayer().SetVolume((double)volume / 100) * 100);
            }));
        }

        public int VolumeGetMax()
        {
            int maxVolume = 100;
            Application.Current.Dispatcher.Invoke(new Action(() => {
                maxVolume = (int)window.GetClassPlayer().VolumeGetMax();
            }));
            // The player's maximum of 1.0 becomes 1 after the int cast, so the result is 100.
            return 100 * maxVolume;
        }


        public void VolumeSetMute()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                window.GetClassPlayer().Mute();
            }));
        }

        /// <summary>
        /// Leaves fullscreen only if the window is maximized; otherwise it does nothing.
        /// </summary>
        public void BackToExit()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => {
                if (WindowState.Maximized == window.WindowState)
                {
                    ToggleFullScreen();
                }
            }));
        }
    }
}
