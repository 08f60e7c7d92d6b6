/*
 * Builds the headless Avalonia App, with real Skia drawing, for every test in this assembly and
 * runs the tests one at a time.
 */
using Avalonia;
using Avalonia.Headless;
using RFCoordinator;
using RFCoordinator.Tests;

[assembly: AvaloniaTestApplication(typeof(TestAppBuilder))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RFCoordinator.Tests;

public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
