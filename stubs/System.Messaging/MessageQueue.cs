// Stand-in for MSMQ (System.Messaging), with only the members CustomMessageQueue calls. A queue
// path ".\private$\name" is the folder <GENIE_MSMQ_ROOT>/private$/name; each message is one file
// holding the body, received oldest first by any process. A queue exists when its folder exists.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Messaging
{
    public class Message
    {
        public Stream BodyStream { get; set; } = new MemoryStream();
    }

    public class MessageQueue
    {
        private static long _sequence;
        private readonly string _folder;

        public MessageQueue(string path)
        {
            _folder = FolderOf(path);
        }

        private static string FolderOf(string path)
        {
            var root = Environment.GetEnvironmentVariable("GENIE_MSMQ_ROOT") ?? Path.Combine(Path.GetTempPath(), "genie-msmq");
            var parts = path.Split('\\').Where(p => p != ".").ToArray();
            return Path.Combine(new[] { root }.Concat(parts).ToArray());
        }

        public static bool Exists(string path) => Directory.Exists(FolderOf(path));

        public void Purge()
        {
            foreach (var file in Directory.GetFiles(_folder, "*.msg")) File.Delete(file);
        }

        public void Send(object obj)
        {
            var message = (Message)obj;
            var name = $"{DateTime.UtcNow.Ticks:D19}-{Interlocked.Increment(ref _sequence):D6}-{Guid.NewGuid():N}";
            var temp = Path.Combine(_folder, name + ".tmp");
            using (var file = File.Create(temp))
            {
                message.BodyStream.Position = 0;
                message.BodyStream.CopyTo(file);
            }

            File.Move(temp, Path.Combine(_folder, name + ".msg"));
        }

        /// <summary>
        /// Waits for the oldest message and takes it off the queue.
        /// </summary>
        public Message Receive()
        {
            while (true)
            {
                foreach (var file in Directory.GetFiles(_folder, "*.msg").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
                {
                    var claimed = file + "." + Guid.NewGuid().ToString("N");
                    try
                    {
                        File.Move(file, claimed);
                    }
                    catch (IOException)
                    {
                        continue; // another receiver took it
                    }

                    var message = new Message { BodyStream = new MemoryStream(File.ReadAllBytes(claimed)) };
                    File.Delete(claimed);
                    return message;
                }

                Thread.Sleep(50);
            }
        }
    }
}
