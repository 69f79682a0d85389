/*
 * Loads four embedded frameworks, then starts AppKit and runs the application's main event loop
 * with the launch arguments.
 */
using AppKit;
using Foundation;

namespace Subtitles
{
	class AppLauncher
	{
		static void Main(string[] args)
		{
			global::App.Embedding.SparkleFrameworkLoader.LoadFramework();
			global::App.Embedding.PaddleFrameworkLoader.LoadFramework();
			global::App.Embedding.ProgressIndicatorFrameworkLoader.LoadFramework();
			global::App.Embedding.AppMessagesKitFrameworkLoader.LoadFramework();

			// Init must come before Main, which runs the event loop.
			NSApplication.Init();
			NSApplication.Main(args);
		}
	}
}
