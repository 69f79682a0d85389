/*
 * Range check for HearingImpairedPreference: true only when the underlying integer is 0, 1 or 2.
 */
namespace Subtitles2 {
  public static class HearingImpairedPreferenceExtensions {
    public static bool IsValid(this HearingImpairedPreference c)=>(int)c >=0 && (int)c <=2;
  }
}
