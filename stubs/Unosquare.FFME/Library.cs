// Stand-in for FFME.Windows' Unosquare.FFME.Library (the FFmpeg loader), with only the members the
// state machine calls: it checks that the FFmpeg folder holds ffmpeg.
using System.IO;
using System.Threading.Tasks;

namespace Unosquare.FFME
{
    public static class Library
    {
        public static string FFmpegDirectory { get; set; }

        public static Task<bool> LoadFFmpegAsync() =>
            Task.FromResult(FFmpegDirectory != null && File.Exists(Path.Combine(FFmpegDirectory, "ffmpeg.exe")));
    }
}
