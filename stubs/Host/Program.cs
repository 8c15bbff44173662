// Stand-in for the browser page that holds Silverlight's plug-in: it starts TortaVio.App from the folder SITE
// and passes it the pointer, the left button and time, one command a line on standard input.
namespace Host
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using Silverlight;

    public static class Program
    {
        public static void Main(string[] args)
        {
            Plugin plugin = new Plugin(() => new TortaVio.App(), args.Length > 0 ? args[0] : AppContext.BaseDirectory);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                string command = words.Length > 0 ? words[0] : string.Empty;
                double number = 0;
                bool numbered = words.Length == 3 && command == "move" || words.Length == 2 && command == "wait";
                if (numbered && !double.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    command = string.Empty;
                }
                if (command == "move" && (words.Length == 2 || numbered))
                {
                    if (!plugin.Move(words[1], number))
                    {
                        Console.Error.WriteLine("No element named " + words[1]);
                    }
                }
                else if (command == "wait" && numbered)
                {
                    plugin.Wait(number);
                }
                else if (line.Trim() == "down")
                {
                    plugin.Down();
                }
                else if (line.Trim() == "up")
                {
                    plugin.Up();
                }
                else if (line.Trim() == "show")
                {
                    Console.WriteLine("Plugin IsFullScreen={0} ActualWidth={1} ActualHeight={2}", Application.Current.Host.Content.IsFullScreen, Application.Current.Host.Content.ActualWidth, Application.Current.Host.Content.ActualHeight);
                    Show((FrameworkElement)Application.Current.RootVisual, 0);
                }
                else
                {
                    Console.Error.WriteLine("Unknown command: " + line);
                }
            }
            plugin.Exit();
        }

        private static void Show(FrameworkElement element, int depth)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0}{1} {2} Width={3} Height={4} Opacity={5} Visibility={6}", new string(' ', depth * 2), element.GetType().Name, element.Name, element.Width, element.Height, element.Opacity, element.Visibility);
            if (element is TextBlock)
            {
                line += " Text=" + ((TextBlock)element).Text;
            }
            MediaElement media = element as MediaElement;
            if (media != null)
            {
                line += string.Format(CultureInfo.InvariantCulture, " CurrentState={0} Position={1} NaturalDuration={2} DownloadProgress={3} Volume={4} IsMuted={5}", media.CurrentState, media.Position, media.NaturalDuration, media.DownloadProgress, media.Volume, media.IsMuted);
            }
            Console.WriteLine(line);
            foreach (FrameworkElement child in Plugin.Children(element))
            {
                Show(child, depth + 1);
            }
        }
    }
}
