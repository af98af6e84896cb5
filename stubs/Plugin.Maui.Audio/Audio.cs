// Stand-in for Plugin.Maui.Audio (not served here): only the members this app calls.
namespace Plugin.Maui.Audio;

public interface IAudioManager
{
    IAudioPlayer CreatePlayer(Stream audioStream);
}

public interface IAudioPlayer : IDisposable
{
    event EventHandler PlaybackEnded;

    double Volume { get; set; }

    void Play();
}

public class AudioManager : IAudioManager
{
    public static IAudioManager Current { get; } = new AudioManager();

    public IAudioPlayer CreatePlayer(Stream audioStream) => new StreamAudioPlayer(audioStream);
}

/// <summary>There is no sound device here: playing reads the sound to its end.</summary>
class StreamAudioPlayer : IAudioPlayer
{
    readonly Stream audioStream;

    public StreamAudioPlayer(Stream audioStream) => this.audioStream = audioStream;

    public double Volume { get; set; } = 1.0;

    public event EventHandler PlaybackEnded;

    public void Play()
    {
        audioStream.CopyTo(Stream.Null);
        PlaybackEnded?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose() => audioStream.Dispose();
}
