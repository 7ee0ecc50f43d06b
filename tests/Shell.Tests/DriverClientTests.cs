using System;
using System.Runtime.InteropServices;
using Core;
using DriverClientLibrary;
using GarleRia;
using Xunit;

namespace Shell.Tests
{
    public class DriverClientTests
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Verdict
        {
            public int Allowed;
            public int Code;
        }

        private sealed class Client : DriverClientBase
        {
            public IDriverNotification Last;

            public Client(string port) : base("TestFilter", port, 2, 4096)
            {
            }

            public ConnectionState Current => State;

            protected override object NotificationsHandler(IDriverNotification notification)
            {
                Last = notification;
                var data = new byte[notification.DataLength];
                Marshal.Copy(notification.Data, data, 0, data.Length);
                return new Verdict { Allowed = data.Length, Code = notification.Type };
            }
        }

        private sealed class Command : IDriverCommand
        {
            public int Type { get; set; }

            public byte[] Data { get; set; }
        }

        [Fact]
        public void CommandsAndNotificationsTravelThroughThePort()
        {
            byte[] received = null;
            var port = FilterPortStandIn.Open("\\CommandsPort", request =>
            {
                received = request;
                return BitConverter.GetBytes(1).Concat(BitConverter.GetBytes(42));
            });
            using (var client = new Client("\\CommandsPort"))
            {
                Assert.Equal(ConnectionState.Connected, client.Current);

                var verdict = client.ExecuteCommand<Verdict>(new Command { Type = 7, Data = new byte[] { 9, 8, 7 } });
                Assert.Equal(new byte[] { 7, 0, 0, 0, 3, 0, 0, 0, 9, 8, 7 }, received);
                Assert.Equal(42, verdict.Code);

                var reply = port.Notify(5, new byte[] { 1, 2, 3, 4 }, 8).Result;
                Assert.Equal(5, client.Last.Type);
                Assert.Equal(4, BitConverter.ToInt32(reply, 0));
                Assert.Equal(5, BitConverter.ToInt32(reply, 4));

                client.Disconnect();
                Assert.Equal(ConnectionState.Closed, client.Current);
            }

            port.Close();
        }

        [Fact]
        public void DriverErrorFaultsTheConnectionAndMissingPortLeavesItFaulted()
        {
            var port = FilterPortStandIn.Open("\\FailingPort", request => new byte[64]);
            using (var client = new Client("\\FailingPort"))
            {
                // The reply is larger than the response structure: the send fails.
                Assert.Throws<InvalidOperationException>(() => client.ExecuteCommand<Verdict>(new Command { Type = 1 }));
                Assert.Equal(ConnectionState.Faulted, client.Current);
                var again = Assert.Throws<InvalidOperationException>(() => client.ExecuteCommand(new Command { Type = 1 }));
                Assert.Equal("Not connected.", again.Message);
            }

            port.Close();
            using (var client = new Client("\\NoSuchPort"))
            {
                Assert.Equal(ConnectionState.Faulted, client.Current);
            }
        }

        private sealed class HostedService : RenleniaDriverService
        {
            public void StartAsServiceControlManager() => OnStart(new string[0]);
        }

        [Fact]
        public void ServiceStartConnectsToTheDriverAndEnablesIt()
        {
            byte[] received = null;
            var port = FilterPortStandIn.Open(FilterDriverClient.PortName, request =>
            {
                if (request[0] == 9)
                {
                    // More than the reply structure holds: the send fails.
                    return new byte[64];
                }

                received = request;
                return null;
            });
            new HostedService().StartAsServiceControlManager();
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 }, received);
            Assert.True(DriverHost.Current.Client.IsConnected);

            // A driver error faults the connection; the service's runner connects again and
            // re-enables the driver.
            received = null;
            Assert.Throws<InvalidOperationException>(() => DriverHost.Current.Client.ExecuteCommand<Verdict>(new Command { Type = 9 }));
            Assert.False(DriverHost.Current.Client.IsConnected);
            new SyncRunner().Check();
            Assert.True(DriverHost.Current.Client.IsConnected);
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 }, received);
            DriverHost.Current.Client.Dispose();
            port.Close();
        }
    }

    internal static class ByteArrayExtensions
    {
        public static byte[] Concat(this byte[] first, byte[] second)
        {
            var all = new byte[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }
    }
}
