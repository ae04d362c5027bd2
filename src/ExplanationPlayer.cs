using System;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;

/// <summary>
/// Plays an exercise's spoken explanation: the first .wav file (by name) in the explanation
/// folder. Duration comes from the file's header; while playing, RemainingTime counts down every
/// 100 ms on a timer thread, and playback ends by itself when it reaches zero. Stop and the end
/// of playback set RemainingTime back to Duration.
/// </summary>
public sealed class ExplanationPlayer : ObservableObject, IDisposable
{
    private readonly SoundPlayer player = new SoundPlayer();
    private readonly object sync = new object();
    private DateTime startedAt;
    private Timer timer;
    private string explanationFile;
    private bool isPlaying;
    private TimeSpan duration;
    private TimeSpan remainingTime;

    public bool IsPlaying
    {
        get { return isPlaying; }
        private set { SetProperty(value, ref isPlaying, StringTable.Resolve(1922819150)); }
    }

    public TimeSpan Duration
    {
        get { return duration; }
        private set { SetProperty(value, ref duration, StringTable.Resolve(1922819219)); }
    }

    public TimeSpan RemainingTime
    {
        get { return remainingTime; }
        private set { SetProperty(value, ref remainingTime, StringTable.Resolve(1922819262)); }
    }

    /// <summary>
    /// Stops any playback and takes the explanation from the folder. A folder without a .wav file
    /// leaves nothing to play and a zero duration.
    /// </summary>
    public void SetExplanationFolderPath(string folderPath)
    {
        Stop();
        explanationFile = Directory.Exists(folderPath)
            ? Directory.GetFiles(folderPath, "*.wav").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).FirstOrDefault()
            : null;
        Duration = explanationFile != null ? ReadWaveDuration(explanationFile) : TimeSpan.Zero;
        RemainingTime = Duration;
    }

    /// <summary>
    /// Plays the explanation from its start; does nothing when there is none.
    /// </summary>
    public void Play()
    {
        if (explanationFile == null)
        {
            return;
        }
        Stop();
        lock (sync)
        {
            player.SoundLocation = explanationFile;
            player.Play();
            startedAt = DateTime.UtcNow;
            timer = new Timer(OnTimerTick, null, 100, 100);
        }
        IsPlaying = true;
    }

    public void Stop()
    {
        lock (sync)
        {
            if (timer == null)
            {
                return;
            }
            timer.Dispose();
            timer = null;
            player.Stop();
        }
        IsPlaying = false;
        RemainingTime = Duration;
    }

    public void Dispose()
    {
        Stop();
        player.Dispose();
    }

    private void OnTimerTick(object state)
    {
        TimeSpan remaining;
        lock (sync)
        {
            if (timer == null)
            {
                return;
            }
            remaining = Duration - (DateTime.UtcNow - startedAt);
        }
        if (remaining > TimeSpan.Zero)
        {
            RemainingTime = remaining;
        }
        else
        {
            Stop();
        }
    }

    /// <summary>
    /// The length of the sound in a RIFF/WAVE file: the size of its data chunk over the byte rate
    /// given in its fmt chunk.
    /// </summary>
    private static TimeSpan ReadWaveDuration(string path)
    {
        using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
        {
            // RIFF header: "RIFF", size, "WAVE"; then chunks of id, size and data.
            reader.ReadBytes(12);
            int byteRate = 0;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string id = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (id == "fmt ")
                {
                    reader.ReadBytes(8);
                    byteRate = reader.ReadInt32();
                    reader.ReadBytes(size - 12 + (size & 1));
                }
                else if (id == "data")
                {
                    return byteRate > 0 ? TimeSpan.FromSeconds((double)size / byteRate) : TimeSpan.Zero;
                }
                else
                {
                    // Chunks are padded to an even size.
                    reader.ReadBytes(size + (size & 1));
                }
            }
            return TimeSpan.Zero;
        }
    }
}
