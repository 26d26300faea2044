/*
 * Checks that TaskBroker runs work on the scheduler it was given and blocks until that work is
 * done. It also checks that HttpServer detects a reachable address and posts data to it. The HTTP
 * test runs a local HttpListener on a background task that echoes each request back. It then
 * closes the listener and expects the address to be reported as unavailable.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SELVEREN.Common.Tasks;
using SELVEREN.Common.Web;
using Xunit;

namespace Tests.Common
{
    public class TaskAndWebTests
    {
        [Fact]
        public void TaskBrokerRunsOnItsSchedulerAndWaits()
        {
            var scheduler = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
            var broker = new TaskBroker(scheduler);
            Assert.Same(scheduler, broker.RunTask(() => TaskScheduler.Current));
            bool ran = false;
            // The action sleeps 50 ms and ran is already true once the call returns, so RunTask
            // waits for the action to finish.
            broker.RunTask(() => { Task.Delay(50).Wait(); ran = TaskScheduler.Current == scheduler; });
            Assert.True(ran);
        }

        [Fact]
        public void HttpServerProbesAndPostsToListener()
        {
            // Port 0 lets the system pick a free port, which is read and then released for the
            // HttpListener to use.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var uri = new Uri($"http://127.0.0.1:{port}/");
            var listener = new HttpListener();
            listener.Prefixes.Add(uri.ToString());
            listener.Start();
            var serving = Task.Run(() =>
            {
                // Serves at most two requests, each answered with its method, content type and
                // body. A HEAD response gets no body.
                for (int i = 0; i < 2; i++)
                {
                    var context = listener.GetContext();
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    var reply = Encoding.UTF8.GetBytes(context.Request.HttpMethod + " " + context.Request.ContentType + " " + body);
                    if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
            var server = new HttpServer();
            Assert.True(server.IsAvailable(uri));
            Assert.Equal("POST text/plain ping", server.PostData(uri, Encoding.UTF8.GetBytes("ping"), 5000, "text/plain"));
            // The wait is bounded, so the test goes on even if the loop is still blocked waiting
            // for a request.
            serving.Wait(5000);
            listener.Close();
            Assert.False(server.IsAvailable(uri));
        }
    }
}
