/*
 * Delegate type taking one string; SoundHelper starts it with BeginInvoke to speak text.
 */
namespace K8S.Common
{
  public delegate void ReadTextHandler(string text);
}
