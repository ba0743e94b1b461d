using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace SELDELOR.Genie.Tests
{
    /// <summary>
    /// Runs the controller service under mono-service with the panel stand-in and queue folders in
    /// a temp root.
    /// </summary>
    public class ControllerServiceTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "genie-controller-" + Guid.NewGuid().ToString("N"));
        private readonly Process _service;

        public ControllerServiceTests()
        {
            foreach (var queue in KioskFixture.QueueNames) Directory.CreateDirectory(Queue(queue));
            Panel();
            var bin = Path.Combine(HubFixture.RepoRoot, "SELDELOR.Genie.ControllerService", "bin", "Debug", "net48");
            var start = new ProcessStartInfo("mono-service", $"--no-daemon -l:\"{Path.Combine(_root, "lock")}\" -d:\"{bin}\" SELDELOR.Genie.ControllerService.exe") { UseShellExecute = false };
            start.EnvironmentVariables["GENIE_MSMQ_ROOT"] = Path.Combine(_root, "msmq");
            start.EnvironmentVariables["GENIE_PANEL_FILE"] = Path.Combine(_root, "panel.txt");
            _service = Process.Start(start);
        }

        public void Dispose()
        {
            if (!_service.HasExited) _service.Kill();
            _service.WaitForExit();
        }

        private string Queue(string name) => Path.Combine(_root, "msmq", "private$", name);

        /// <summary>
        /// Sets the panel's buttons: the given ones down, the handset (9) on its cradle, the rest up.
        /// </summary>
        private void Panel(params int[] down)
        {
            var states = Enumerable.Range(0, 32).Select(i => i == 9 || down.Contains(i) ? '1' : '0').ToArray();
            File.WriteAllText(Path.Combine(_root, "panel.tmp"), new string(states));
            File.Copy(Path.Combine(_root, "panel.tmp"), Path.Combine(_root, "panel.txt"), true);
        }

        private void SendReady(bool isReady)
        {
            File.WriteAllText(Path.Combine(Queue("genie-sms-controller"), $"{DateTime.UtcNow.Ticks}.msg"), $"{{\"IsReady\":{isReady.ToString().ToLowerInvariant()}}}");
        }

        /// <summary>
        /// The messages posted to the queue, once it holds at least the given number.
        /// </summary>
        private string[] Posted(string queue, int atLeast = 0)
        {
            KioskFixture.WaitFor(() => Directory.GetFiles(Queue(queue), "*.msg").Length >= atLeast);
            return Directory.GetFiles(Queue(queue), "*.msg").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal).Select(File.ReadAllText).ToArray();
        }

        [Fact]
        public void AfterTheReadyMessageTheStartupMessagesArePostedAndAPressIsPostedOnce()
        {
            Panel(3);
            Panel();
            Assert.Empty(Posted("genie-controller-buttons"));

            SendReady(true);
            Assert.Equal(new[] { "{\"Value\":0,\"State\":false,\"IsManager\":false}" }, Posted("genie-controller-keycard", 1));
            Assert.Equal(new[] { "{\"ButtonId\":9,\"State\":true,\"IsPhone\":true}" }, Posted("genie-controller-buttons"));

            Panel(3);
            Assert.Equal("{\"ButtonId\":3,\"State\":true,\"IsPhone\":false}", Posted("genie-controller-buttons", 2).Last());
            Panel();
            Panel(4);
            Assert.Equal(new[] { 9, 3, 4 }, Posted("genie-controller-buttons", 3).Select(m => m.Split(':', ',')[1]).Select(int.Parse));
        }

        [Fact]
        public void TwoButtonsPressedInOnePollPostNothing()
        {
            SendReady(true);
            Posted("genie-controller-keycard", 1);
            // A card goes in in the same poll, so its message shows that the poll has been made.
            Panel(0, 1, 2, 29);

            Assert.Equal(2, Posted("genie-controller-keycard", 2).Length);
            Assert.Single(Posted("genie-controller-buttons"));
        }

        [Fact]
        public void AnInsertedCardPostsItsCodeWithTheManagerFlag()
        {
            SendReady(true);
            Posted("genie-controller-keycard", 1);
            // Card code 5 on buttons 14-29 (most significant first), card in (0), manager (13).
            Panel(0, 13, 27, 29);

            Assert.Equal("{\"Value\":5,\"State\":true,\"IsManager\":true}", Posted("genie-controller-keycard", 2).Last());
        }

        [Fact]
        public void ANotReadyMessageStopsPolling()
        {
            SendReady(true);
            Posted("genie-controller-keycard", 1);
            SendReady(false);
            KioskFixture.WaitFor(() => Directory.GetFiles(Queue("genie-sms-controller"), "*.msg").Length == 0);
            Panel(4);
            // A few polls' time, in which a press would be posted.
            Thread.Sleep(500);

            Assert.Single(Posted("genie-controller-buttons"));
            Assert.Single(Posted("genie-controller-keycard"));
        }
    }
}
