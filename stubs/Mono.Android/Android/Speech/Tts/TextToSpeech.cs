// Stand-in for Android.Speech.Tts.TextToSpeech, OperationResult, QueueMode and LanguageAvailableResult (Mono.Android):
// an engine with every language, ready once the UI thread has run; what it speaks is written to the log.
using Android.Content;
using Android.OS;

namespace Android.Speech.Tts
{
    public enum OperationResult
    {
        Stopped = -2,
        Error = -1,
        Success = 0
    }

    public enum QueueMode
    {
        Flush = 0,
        Add = 1
    }

    public enum LanguageAvailableResult
    {
        NotSupported = -2,
        MissingData = -1,
        Available = 0,
        CountryAvailable = 1,
        CountryVarAvailable = 2
    }

    public class TextToSpeech : Java.Lang.Object
    {
        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }

        // As on Android, the listener is told on the UI thread that the engine is ready.
        public TextToSpeech(Context context, IOnInitListener listener)
        {
            Looper.MainLooper.Post(() => listener.OnInit(OperationResult.Success));
        }

        public LanguageAvailableResult SetLanguage(Java.Util.Locale loc)
        {
            // Every locale is reported available here; on Android the answer depends on the
            // engine's installed data.
            return LanguageAvailableResult.Available;
        }

        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            Android.Util.Log.Info("TextToSpeech", "speak \"" + text + "\"");
            return OperationResult.Success;
        }
    }
}
