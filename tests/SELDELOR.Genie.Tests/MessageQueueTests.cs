using System;
using System.Collections.Concurrent;
using System.IO;
using SELDELOR.Genie.MessageQueuing;
using Xunit;

namespace SELDELOR.Genie.Tests
{
    public class MessageQueueTests
    {
        [Fact]
        public void QueuesAreReportedMissingAndAReceiverKeepsReceivingAfterItsCallbackThrows()
        {
            var root = Path.Combine(Path.GetTempPath(), "genie-queues-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GENIE_MSMQ_ROOT", root);
            foreach (var queue in KioskFixture.QueueNames) Directory.CreateDirectory(Path.Combine(root, "private$", queue));
            Directory.Delete(Path.Combine(root, "private$", "genie-display-mediastatus"));
            Assert.Equal(@".\private$\genie-display-mediastatus", CustomMessageQueue.AllQueuesInstalled());
            Directory.CreateDirectory(Path.Combine(root, "private$", "genie-display-mediastatus"));
            Assert.Equal(string.Empty, CustomMessageQueue.AllQueuesInstalled());

            var sender = new CustomMessageQueue(new CustomMessageQueueArgs { QueueName = MessageQueueType.ButtonPressed });
            sender.Send("stale");
            new CustomMessageQueue(new CustomMessageQueueArgs { QueueName = MessageQueueType.ButtonPressed, Purge = true });
            var received = new BlockingCollection<string>();
            new CustomMessageQueue(new CustomMessageQueueArgs
            {
                QueueName = MessageQueueType.KeypadButtons,
                MessageReceivedCallback = (source, e) =>
                {
                    received.Add(e.MessageBody);
                    if (e.MessageBody == "first") throw new InvalidOperationException();
                }
            });
            sender.Send("first");
            sender.Send("second ü");

            Assert.True(received.TryTake(out var first, 5000));
            Assert.True(received.TryTake(out var second, 5000));
            Assert.Equal(new[] { "first", "second ü" }, new[] { first, second });
        }
    }
}
