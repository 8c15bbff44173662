namespace TortaVio.Tests
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Silverlight;
    using Xunit;

    public class PlayerTests
    {
        private readonly Plugin plugin = new Plugin(() => new App(), AppContext.BaseDirectory);

        private static T Find<T>(string name)
        {
            return (T)((FrameworkElement)Application.Current.RootVisual).FindName(name);
        }

        [Fact]
        public void StartOpensAndPlaysTheVideo()
        {
            Assert.IsType<Braletec.TortaVio>(Application.Current.RootVisual);
            MediaElement media = Find<MediaElement>("TstringMovieObject");
            Assert.Equal(TimeSpan.FromSeconds(10), media.NaturalDuration.TimeSpan);
            Assert.Equal(MediaElementState.Playing, media.CurrentState);
            Assert.Equal(string.Empty, Find<TextBlock>("tbInfo").Text);
            Assert.Equal(540, Find<Grid>("DownloadedPercent").Width);
            Assert.Equal("100%", Find<TextBlock>("TstringSliderLoadedPercentText").Text);
        }
    }
}
