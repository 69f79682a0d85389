// Stand-in for the CoreAnimation namespace of Xamarin.Mac (headless): the program imports it
// (I.cs) but calls nothing in it; the timing function is what NSAnimationContext would take.
using Foundation;

namespace CoreAnimation
{
	public class CAMediaTimingFunction : NSObject
	{
	}
}
