/*
 * Makes a command fail by staging a missing zip and checks the error report. Send posts one ticket
 * to a local HTTP listener named by TRACKER_HOST, and Don't send posts nothing. When the host is
 * unreachable, the failure is printed on the output while the exit code stays 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace DAModder.Tests
{
    public class ErrorReportTests
    {
        [Fact]
        public void AFailingCommandPostsTheReportOnlyWhenSent()
        {
            Start.Reset();
            // Port 0 lets the system pick a free port; the probe is then stopped so the
            // HttpListener can bind the same one.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            String host = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            String missing = Path.Combine(Start.Work, "missing.zip");
            String output;
            List<String> dialogs;
            Environment.SetEnvironmentVariable("TRACKER_HOST", host);
            try
            {
                using (HttpListener tracker = new HttpListener())
                {
                    tracker.Prefixes.Add(host + "/");
                    tracker.Start();
                    Task<String> ticket = Task.Run(() =>
                    {
                        HttpListenerContext context = tracker.GetContext();
                        String body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        context.Response.StatusCode = 201;
                        context.Response.Close();
                        return context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body;
                    });

                    // The callback answers every dialog; the only one shown is the Error form,
                    // where OK means Send.
                    Assert.Equal(1, Start.Run(out output, out dialogs, form => DialogResult.OK, "stage", missing));
                    Assert.Equal(new[] { "Error" }, dialogs);
                    Assert.True(ticket.Wait(10000));
                    Assert.StartsWith("POST /projects/42256/tickets.xml <ticket><body>", ticket.Result);
                    Assert.Contains("from DAModder version: 1.0.0.0", ticket.Result);
                    Assert.Contains("<title>DAModder error in command 'stage'</title>", ticket.Result);

                    // This is a fresh wait for a second request; after Cancel, none may arrive
                    // within one second.
                    Task<HttpListenerContext> unsent = tracker.GetContextAsync();
                    Assert.Equal(1, Start.Run(out output, out dialogs, form => DialogResult.Cancel, "stage", missing));
                    Assert.Equal(new[] { "Error" }, dialogs);
                    Assert.False(unsent.Wait(1000));
                }

                // The tracker is disposed, so nothing listens on the port and sending the report
                // fails inside Main's inner catch.
                Assert.Equal(1, Start.Run(out output, out dialogs, form => DialogResult.OK, "stage", missing));
                Assert.Contains("The error report could not be sent", output);
            }
            finally
            {
                // Cleared in finally so later tests do not inherit the local tracker host.
                Environment.SetEnvironmentVariable("TRACKER_HOST", null);
            }
        }
    }
}
