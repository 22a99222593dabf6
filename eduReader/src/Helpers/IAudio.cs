/*
 * Defines audio playback calls: start a file, pause, play, stop, get or set position, get
 * duration, and clean up.
 */
namespace eduReader.Helpers
{
    public interface IAudio
    {
        void StartAudioFile(string fileName);
        void PauseAudioFile();
        void StopAudioFile();
        void PlayAudioFile();
        double GetSongDuration();
        double GetSongPosition();
        void SetSongPosition(int newPosition);
        void Cleanup();
    }
}
