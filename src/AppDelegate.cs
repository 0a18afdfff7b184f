/*
 * Registers the iOS app delegate that builds the app through MauiProgram.CreateMauiApp.
 */
using Foundation;

namespace quavoza.top0CameraTool;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
