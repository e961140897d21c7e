// Stand-in for the Vlc.DotNet player library (not served by any registry here): only the members
// valrarex calls, handing the playing on to WPF's own MediaElement. Not the real library.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Vlc.DotNet.Core;

namespace Vlc.DotNet.Core
{
    /// <summary>A log line of the player.</summary>
    public class VlcMediaPlayerLogEventArgs : EventArgs
    {
        public string Level { get; set; }
        public string Message { get; set; }
        public string Module { get; set; }
    }
}

namespace Vlc.DotNet.Forms
{
    public class VlcLibDirectoryNeededEventArgs : EventArgs
    {
        public DirectoryInfo VlcLibDirectory { get; set; }
    }

    /// <summary>Volume on the 0-100 scale.</summary>
    public class AudioManagement
    {
        private readonly MediaElement media;
        internal AudioManagement(MediaElement media) { this.media = media; }
        public int Volume
        {
            get { return (int)Math.Round(media.Volume * 100); }
            set { media.Volume = Math.Max(0, Math.Min(100, value)) / 100.0; }
        }
    }

    /// <summary>The player behind Wpf.VlcControl.MediaPlayer.</summary>
    public class VlcControl
    {
        private readonly MediaElement media;
        private bool opened;
        private bool playing;

        public event EventHandler<VlcLibDirectoryNeededEventArgs> VlcLibDirectoryNeeded;
        public event EventHandler<VlcMediaPlayerLogEventArgs> Log;

        internal VlcControl(MediaElement media)
        {
            this.media = media;
            media.LoadedBehavior = MediaState.Manual;
            media.UnloadedBehavior = MediaState.Stop;
            media.MediaOpened += (s, e) => opened = true;
            media.MediaEnded += (s, e) => playing = false;
            media.MediaFailed += (s, e) =>
            {
                playing = false;
                Log?.Invoke(this, new VlcMediaPlayerLogEventArgs { Level = "Error", Message = e.ErrorException?.Message, Module = "MediaElement" });
            };
            Audio = new AudioManagement(media);
        }

        /// <summary>Asks for the library folder; MediaElement needs none, so the answer is not used.</summary>
        public void EndInit()
        {
            VlcLibDirectoryNeeded?.Invoke(this, new VlcLibDirectoryNeededEventArgs());
        }

        public AudioManagement Audio { get; }
        public VlcControl VlcMediaPlayer { get { return this; } }

        public bool IsPlaying { get { return playing && opened; } }

        /// <summary>Length in milliseconds, 0 until the media is open.</summary>
        public long Length
        {
            get { return media.NaturalDuration.HasTimeSpan ? (long)media.NaturalDuration.TimeSpan.TotalMilliseconds : 0; }
        }

        /// <summary>Position in milliseconds.</summary>
        public long Time
        {
            get { return (long)media.Position.TotalMilliseconds; }
            set { media.Position = TimeSpan.FromMilliseconds(Math.Max(0, value)); }
        }

        public void Play(Uri uri)
        {
            opened = false;
            media.Source = uri;
            Play();
        }

        public void Play() { media.Play(); playing = true; }
        public void Pause() { media.Pause(); playing = false; }
        public void Stop() { media.Stop(); playing = false; }
    }
}

namespace Vlc.DotNet.Wpf
{
    /// <summary>The player element placed in XAML.</summary>
    public class VlcControl : ContentControl
    {
        public VlcControl()
        {
            MediaElement media = new MediaElement();
            Content = media;
            Background = System.Windows.Media.Brushes.Black;
            MediaPlayer = new Forms.VlcControl(media);
        }

        public Forms.VlcControl MediaPlayer { get; }
    }
}
