/*
 * Builds the MAUI app with App as root and registers two OpenSans text fonts and the icon font
 * under the alias TOP0IconFont.
 */
using Microsoft.Extensions.Logging;

namespace quavoza.top0CameraTool;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.ConfigureFonts(fonts =>
			{
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");


				fonts.AddFont("top0CameraTooliconfont.ttf", "TOP0IconFont");
            });

		return builder.Build();
	}
}
