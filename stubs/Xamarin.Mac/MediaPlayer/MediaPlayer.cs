// Stand-in for the MediaPlayer namespace of Xamarin.Mac (headless): the program imports it
// (Paddle.cs) but calls nothing in it, so it holds only the namespace.
namespace MediaPlayer
{
	static class NamespaceMarker
	{
	}
}
