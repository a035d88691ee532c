using Android.Content;
using Android.Speech.Tts;

namespace AlvaVel.Helpers
{
    /// <summary>
    /// Speaks a text through Android's TextToSpeech. The first call starts the engine and the text
    /// is spoken once it is ready; later calls on the same instance speak at once.
    /// </summary>
    public class TextToSpeechImplementation : Java.Lang.Object, TextToSpeech.IOnInitListener
    {
        TextToSpeech speaker;
        string toSpeak;

        public void Speak(Context context, string text)
        {
            toSpeak = text;
            if (speaker == null)
            {
                speaker = new TextToSpeech(context, this);
            }
            else
            {
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }

        public void OnInit(OperationResult status)
        {
            if (status == OperationResult.Success)
            {
                speaker.Speak(toSpeak, QueueMode.Flush, null, null);
            }
        }
    }
}
