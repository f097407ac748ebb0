using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PrivaVia.Cabinet.Server.Server.F2.PDF;
using PrivaVia.Pdf.Common;
using PrivaVia.Pdf.Common.Multiprocessing;
using PrivaVia.Pdf.Conversion;
using PrivaVia.Utility;
using PrivaVia.WebKitHtmlToPdf;
using PrivaVia.Windows.FileHandling;
using Xunit;

namespace PrivaVia.Tests.Pdf
{
    [Collection("AppSettingsProvider")]
    public class SlaveProcessPoolTests
    {
        // The pool starts a PrivaVia.Pdf.Slave process, sends it the task over the pipe, the slave
        // converts the document with the engine the task names (LibreOffice) and reports the PDF.
        private static object RunInSlave(Type engine, PdfConversionTaskKind kind, string input, string dest, string dir)
        {
            Exception slaveError = null;
            PdfSlaveErrorHandler onError = (slave, e) => slaveError ??= e;
            MultiProcessing.SlaveError += onError;
            MultiProcessing.SlaveException += onError;
            // Another test may have stopped the pools.
            MultiProcessing.StartPools();
            try
            {
                var conversion = MultiProcessing.PdfConversionTaskAsync(engine, kind, input, dest, new PdfConverterArguments { TempPath = dir },
                    TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2), null);
                for (int i = 0; i < 600 && !conversion.IsCompleted && slaveError == null; i++) Thread.Sleep(100);
                Assert.Null(slaveError);
                return conversion.Result;
            }
            finally
            {
                MultiProcessing.SlaveError -= onError;
                MultiProcessing.SlaveException -= onError;
            }
        }

        // The first page's text, as LibreOffice writes it: one-byte codes, each read through its font's ToUnicode map.
        private static string FirstPageText(string pdf, out int pageCount)
        {
            using var document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
            pageCount = document.PageCount;
            var page = document.Pages[0];
            var fonts = page.Resources.Elements.GetDictionary("/Font");
            var text = new StringBuilder();
            Dictionary<string, string> map = null;
            foreach (Match m in Regex.Matches(Encoding.ASCII.GetString(page.Contents.CreateSingleContent().Stream.UnfilteredValue), @"(/\w+) [\d.]+ Tf|<(\w+)>"))
            {
                if (m.Groups[1].Success)
                    map = Regex.Matches(Encoding.ASCII.GetString(fonts.Elements.GetDictionary(m.Groups[1].Value).Elements.GetDictionary("/ToUnicode").Stream.UnfilteredValue), @"<(\w\w)> <(\w{4,})>")
                        .Cast<Match>().ToDictionary(c => c.Groups[1].Value, c => Encoding.BigEndianUnicode.GetString(
                            Enumerable.Range(0, c.Groups[2].Length / 2).Select(i => Convert.ToByte(c.Groups[2].Value.Substring(2 * i, 2), 16)).ToArray()));
                else
                    for (int i = 0; i < m.Groups[2].Length; i += 2) text.Append(map[m.Groups[2].Value.Substring(i, 2)]);
            }
            return text.ToString();
        }

        // HTML goes through LibreOffice's Writer HTML import: one page, headings and body on it. Then an .eml is
        // pre-converted to HTML in the slave (by the mail reader that the slave's ApplicationInit listeners register,
        // with the mail's header table), and that file, in the slave's temporary folder, is converted.
        [Fact]
        public void PoolConvertsHtmlAndAPreConvertedMailInSlaveProcesses()
        {
            var dir = Path.Combine(Path.GetTempPath(), "pdfpool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            AppSettingsProvider.Initialize(new NameValueCollection { ["Pdf.TempResourcesPath"] = dir });
            // Every finished task cleans up the temporary folders, as a server does once a minute has passed.
            var throttle = TemporaryFileManager.CleanupThrottleMinInterval;
            TemporaryFileManager.CleanupThrottleMinInterval = TimeSpan.Zero;
            try
            {
                var input = Path.Combine(dir, "letter.htm");
                File.WriteAllText(input, "<html><body><h1>Letter to the council</h1><h2>Our reply</h2><p>Hello from the pool.</p></body></html>");
                var dest = Path.Combine(dir, "letter.pdf");

                Assert.Equal(dest, RunInSlave(typeof(WebKitHtmlToPdfConverter), PdfConversionTaskKind.Conversion, input, dest, dir));
                var text = FirstPageText(dest, out int pageCount);
                Assert.Equal(1, pageCount);
                Assert.Contains("Letter to the council", text);
                Assert.Contains("Our reply", text);
                Assert.Contains("Hello from the pool.", text);

                var mail = Path.Combine(dir, "mail.eml");
                File.WriteAllText(mail, "From: Alice <alice@example.org>\r\nTo: Bob <bob@example.org>\r\nSubject: Meeting notes\r\n" +
                    "MIME-Version: 1.0\r\nContent-Type: text/html; charset=utf-8\r\n\r\n<html><body><p>See you on Monday.</p></body></html>\r\n");
                var pre = (PdfPreConversionResult)RunInSlave(typeof(F2MailPdfPreConverter), PdfConversionTaskKind.PreConversion, mail, null, dir);
                RunInSlave(typeof(WebKitHtmlToPdfConverter), PdfConversionTaskKind.Conversion, pre.NewInputFile, dest, dir);
                text = FirstPageText(dest, out _);
                Assert.Contains("Meeting notes", text);
                Assert.Contains("alice@example.org", text);
                Assert.Contains("See you on Monday.", text);
            }
            finally
            {
                MultiProcessing.StopPools().Wait(TimeSpan.FromSeconds(20));
                // The stopped slaves' temporary folders.
                TemporaryFileManager.Cleanup(force: true);
                TemporaryFileManager.CleanupThrottleMinInterval = throttle;
                AppSettingsProvider.Initialize(new NameValueCollection());
                try { Directory.Delete(dir, true); } catch { }
            }
        }

        // A task waits for a free slave. Then the ready slave is pushed, and above it one that began shutting down
        // (as StopInactiveSlaves leaves one on the stack): the task goes to the ready slave below, instead of waiting
        // for a signal that no slave gives.
        [Fact]
        public void AWaitingTaskGoesToTheReadySlaveBelowOneThatIsShuttingDown()
        {
            var dir = Path.Combine(Path.GetTempPath(), "pdfpool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            AppSettingsProvider.Initialize(new NameValueCollection { ["Pdf.TempResourcesPath"] = dir });
            var input = Path.Combine(dir, "letter.htm");
            File.WriteAllText(input, "<html><body><p>Hello from the pool.</p></body></html>");
            var dest = Path.Combine(dir, "letter.pdf");
            var pool = (SlaveProcessPool)MultiProcessing.GetPoolForEngine(typeof(WebKitHtmlToPdfConverter));
            T Field<T>(string name) => (T)typeof(SlaveProcessPool).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pool);
            var readyStack = Field<ConcurrentStack<SlaveInfo>>("readyStack");
            var stopping = new SlaveInfo(pool);
            try
            {
                RunInSlave(typeof(WebKitHtmlToPdfConverter), PdfConversionTaskKind.Conversion, input, dest, dir);
                SlaveInfo ready = null;
                for (int i = 0; i < 300 && !readyStack.TryPop(out ready); i++) Thread.Sleep(100);
                Field<ManualResetEvent>("slaveReadyNotify").Reset();
                var conversion = MultiProcessing.PdfConversionTaskAsync(typeof(WebKitHtmlToPdfConverter), PdfConversionTaskKind.Conversion, input, dest,
                    new PdfConverterArguments { TempPath = dir }, TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2), null);
                for (int i = 0; i < 300 && Field<RegisteredWaitHandle>("slaveReadyWait") == null; i++) Thread.Sleep(100);

                stopping.TransitionState(SlaveState.ShutdownRequested);
                readyStack.Push(ready);
                readyStack.Push(stopping);
                Field<ManualResetEvent>("slaveReadyNotify").Set();
                Assert.True(conversion.Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(dest, conversion.Result);
            }
            finally
            {
                MultiProcessing.StopPools().Wait(TimeSpan.FromSeconds(20));
                typeof(SlaveProcessPool).GetMethod("CleanupSlave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pool, new object[] { stopping });
                TemporaryFileManager.Cleanup(force: true);
                AppSettingsProvider.Initialize(new NameValueCollection());
                try { Directory.Delete(dir, true); } catch { }
            }
        }
    }
}
