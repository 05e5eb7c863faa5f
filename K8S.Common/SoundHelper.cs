/*
 * Plays alert sounds and speaks text, ignoring any failure in either. PlaySound builds the file
 * path from the enum name under Sounds in the current directory; for example, SoundType.Ok gives
 * Sounds/Ok.wav. ReadText starts the speaking delegate with BeginInvoke, so synthesis runs on a
 * pool thread and the caller returns at once.
 */
using System;
using System.Media;
using System.Speech.Synthesis;
using System.Speech;

namespace K8S.Common
{
  /// <summary>
  /// 声音实用类
  /// </summary>
  public class SoundHelper
  {
    public static void PlaySound(SoundType soundType)
    {
      try
      {
        using (SoundPlayer player = new SoundPlayer(Environment.CurrentDirectory + "/Sounds/" + soundType + ".wav"))
        {
          player.Play();
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// 读取文本
    /// </summary>
    /// <param name="text"></param>
    public static void ReadText(string text)
    {
      ReadTextHandler readText = new ReadTextHandler(AsyncReadTextCallBack);
      readText.BeginInvoke(text, null, null);
    }

    private static void AsyncReadTextCallBack(string text)
    {
      try
      {
        using (SpeechSynthesizer synthesizer = new SpeechSynthesizer())
        {
          synthesizer.Volume = 100;
          synthesizer.Rate = 0;
          synthesizer.SetOutputToDefaultAudioDevice();
          PromptBuilder prompt = new PromptBuilder();
          prompt.AppendText(text);
          // Speak blocks until the text is spoken, which is why it runs off the caller's thread;
          // each call uses its own synthesizer at full volume and default rate.
          synthesizer.Speak(prompt);
        }
      }
      catch
      {
      }
    }
  }
}
