/*
 * Drives the player app through the stub plug-in the way a user would. Each test gets a fresh App,
 * points and clicks on named elements, lets time pass with Wait, and then reads the named elements
 * and the MediaElement TstringMovieObject. Every plug-in call drains the shared dispatcher queue
 * before it returns, so the handlers have finished before an assertion reads their results. The
 * first test asserts that the video served from the output folder lasts 10 seconds.
 */
namespace TortaVio.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Silverlight;
    using Xunit;

    /// <summary>
    /// One class, so that its tests, which share Application.Current and the dispatcher, run one at a time.
    /// </summary>
    public class PlayerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test constructs its own App, which
        /// becomes Application.Current, and serves it from the build output folder.
        /// </summary>
        private readonly Plugin plugin = new Plugin(() => new App(), AppContext.BaseDirectory);

        private MediaElement Media => Find<MediaElement>("TstringMovieObject");

        private static T Find<T>(string name)
        {
            return (T)((FrameworkElement)Application.Current.RootVisual).FindName(name);
        }

        private static double Opacity(string name) => Find<UIElement>(name).Opacity;

        private static double Width(string name) => Find<FrameworkElement>(name).Width;

        private static string Text(string name) => Find<TextBlock>(name).Text;

        /// <summary>
        /// An x of 0 puts the pointer at the element's left edge. Down and Up each drain the queue,
        /// so the click's handlers have run by the time this returns.
        /// </summary>
        private void Click(string name)
        {
            this.plugin.Move(name, 0);
            this.plugin.Down();
            this.plugin.Up();
        }

        [Fact]
        public void StartOpensAndPlaysTheVideo()
        {
            Assert.IsType<Braletec.TortaVio>(Application.Current.RootVisual);
            Assert.Equal(TimeSpan.FromSeconds(10), this.Media.NaturalDuration.TimeSpan);
            Assert.Equal(MediaElementState.Playing, this.Media.CurrentState);
            Assert.Equal(string.Empty, Text("tbInfo"));
            Assert.Equal(540, Width("DownloadedPercent"));
            Assert.Equal("100%", Text("TstringSliderLoadedPercentText"));
        }

        [Fact]
        public void ClicksPauseAndPlay()
        {
            this.Click("ControlPlay");
            Assert.Equal(new object[] { "暂停", 0.5, "Paused" }, new object[] { Text("ControlPlay"), Opacity("tPlayButton"), Text("tbInfo") });
            this.Click("tPlayButton");
            Assert.Equal(new object[] { "播放", 1.0, string.Empty }, new object[] { Text("ControlPlay"), Opacity("tPlayButton"), Text("tbInfo") });
        }

        [Fact]
        public void MuteButtonTogglesIsMuted()
        {
            this.Click("tMutedButton");
            Assert.True(this.Media.IsMuted);
            Assert.Equal(0.5, Opacity("tMutedButton"));
            this.Click("tMutedButton");
            Assert.False(this.Media.IsMuted);
        }

        [Fact]
        public void FullScreenButtonTakesTheScreenAndGivesItBack()
        {
            this.Click("tFullScreenButton");
            Assert.Equal(new[] { 1280.0, 720.0 }, new[] { Width("GlobeFrame"), Find<FrameworkElement>("GlobeFrame").Height });
            Assert.Equal(Visibility.Collapsed, Find<UIElement>("FrameIframe").Visibility);
            this.Click("tFullScreenButton");
            Assert.Equal(new[] { 600.0, 400.0 }, new[] { Width("GlobeFrame"), Find<FrameworkElement>("GlobeFrame").Height });
            Assert.Equal(Visibility.Visible, Find<UIElement>("FrameIframe").Visibility);
        }

        [Fact]
        public void EndOfMediaResetsTheBars()
        {
            // 12 s is past the 10 s end. Advance clamps the position to the end, pauses and raises
            // MediaEnded, and the asserts show that the app then rewinds to zero and clears the
            // bars.
            this.plugin.Wait(12);
            Assert.Equal(new object[] { "重播", 0.0, 540.0, string.Empty }, new object[] { Text("ControlPlay"), Width("TstringPlayState"), Width("DownloadedPercent"), Text("TstringSliderLoadedPercentText") });
            Assert.Equal(TimeSpan.Zero, this.Media.Position);
            Assert.Equal(MediaElementState.Paused, this.Media.CurrentState);
        }

        [Fact]
        public void EndOfMediaWithLoopPlaysAgainFromTheStart()
        {
            this.Click("tLoop");
            this.plugin.Wait(12);
            Assert.Equal(MediaElementState.Playing, this.Media.CurrentState);
            Assert.Equal(TimeSpan.Zero, this.Media.Position);
        }

        [Fact]
        public void PressingTheProgressBarSeeksAndDrags()
        {
            // The asserts work out to 46 pixels per second of the 10 s video: 230 px gives 5 s and
            // a 230 px played bar, 414 px gives 9 s, and 3 s of play gives 138 px in
            // PlayingMovesThePlayedBar.
            this.plugin.Move("DownloadedPercent", 230);
            this.plugin.Down();
            Assert.Equal(TimeSpan.FromSeconds(5), this.Media.Position);
            Assert.Equal(230, Width("TstringPlayState"));
            this.plugin.Move("TstringPlayState", 414);
            Assert.Equal(TimeSpan.FromSeconds(9), this.Media.Position);
            this.plugin.Up();
            this.plugin.Move("DownloadedPercent", 100);
            Assert.Equal(TimeSpan.FromSeconds(9), this.Media.Position);
            this.plugin.Down();
            // The bar is pressed at 100 px, dragged over its background at 100 px, then left
            // through tbInfo. The final 2 s shows that the later move to 300 px no longer seeks.
            this.plugin.Move("TstringSliderBg", 100);
            this.plugin.Move("tbInfo", 0);
            this.plugin.Move("DownloadedPercent", 300);
            Assert.Equal(TimeSpan.FromSeconds(2), this.Media.Position);
        }

        [Fact]
        public void VolumeSliderShowsAndSetsTheVolume()
        {
            this.plugin.Move("VolumeSlider", 0);
            Assert.Equal(1, Opacity("VolumeSlider"));
            // Pointing at the volume step _3 sets Volume to 0.7 and dims _1 and _2 to 0.2, as the
            // next asserts show.
            this.plugin.Move("_3", 0);
            Assert.Equal(0.7, this.Media.Volume, 9);
            Assert.Equal(new[] { 0.2, 0.2, 1, 1, 1, 1, 1, 1, 1, 1 }, Enumerable.Range(1, 10).Select(i => Opacity("_" + i)));
            this.plugin.Move("tbInfo", 0);
            Assert.Equal(0, Opacity("VolumeSlider"));
        }

        [Fact]
        public void PlayingMovesThePlayedBar()
        {
            this.plugin.Wait(3);
            Assert.Equal(138, Width("TstringPlayState"));
        }

        [Fact]
        public void MissingVideoIsClosedAndAnErrorReachesThePage()
        {
            // An empty temporary folder holds no video, so TagLib fails and the MediaElement goes
            // to Closed. This second App is now Application.Current, so Find reads from it.
            Plugin site = new Plugin(() => new App(), Directory.CreateTempSubdirectory().FullName);
            Assert.Equal("Closed", Text("tbInfo"));
            TextWriter console = Console.Error;
            StringWriter page = new StringWriter();
            // The stub HtmlWindow.Eval writes its script to standard error, so swapping the writer
            // captures what the app sends to the page.
            Console.SetError(page);
            site.Move("DownloadedPercent", 100);
            // With no video, this press ends in the error script that the next assert reads. Down
            // still returns, because Plugin rethrows only what the app leaves unhandled.
            site.Down();
            Console.SetError(console);
            Assert.StartsWith("throw new Error(\"Unhandled Error in Silverlight 2 Application ", page.ToString());
            site.Move("tMutedButton", 0);
            site.Down();
            Assert.True(this.Media.IsMuted);
        }
    }
}
