// Stand-in for CommunityToolkit.Maui, which no registry serves here: only the members the app calls.
// A toast is kept and handed to whoever listens (the phone stand-in prints it).
using System.Globalization;
using CommunityToolkit.Maui.Core;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]

namespace CommunityToolkit.Maui.Core
{
    /// <summary>
    /// Toasts are recorded and announced to listeners instead of being displayed; the converters
    /// give plain bool and null tests.
    /// </summary>
    public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Alerts
{
    public sealed class Toast
    {
        public static List<string> Gosterilenler { get; } = new();
        public static event Action<string>? Gosterildi;

        public string Text { get; private init; } = "";
        public ToastDuration Duration { get; private init; }

        /// <summary>
        /// The textSize argument is dropped here, unlike the toolkit, which applies it to the
        /// toast.
        /// </summary>
        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new() { Text = message, Duration = duration };

        public Task Show(CancellationToken token = default)
        {
            lock (Gosterilenler) Gosterilenler.Add(Text);
            Gosterildi?.Invoke(Text);
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
    }

    public class IsStringNotNullOrEmptyConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class IsNotNullConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not null;
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>Loads this assembly, so the XAML loader finds the toolkit's xmlns.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}
