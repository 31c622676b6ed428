/*
 * Abstracts speech output: Speak takes the text to say, and IsSpeaking reports whether speech is
 * under way.
 */
namespace AllertaMeteo.Service
{
    public interface ITextToSpeech
    {
        void Speak(string text);
        bool IsSpeaking();
    }
}
