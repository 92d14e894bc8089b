/*
 * Checks how the command layer handles replies over a loopback TCP socket. The test accepts the
 * connection, reads each command line from it and feeds the replies in by hand. A query that gets
 * no reply must time out, and a range set whose read-back disagrees must throw.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using KST2450_Communication;
using SMU_Auto_Cailbration.ParsingInformation;
using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    public class MotivTests
    {
        // The test plays the MOTiV: it reads each line Command writes and hands the reply to
        // SetResponseData, as Main.ParseData does.
        private static async Task<(Command, StreamReader)> ConnectAsync()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var tcp = new TcpCommunication();
            await tcp.ConnectTcpAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 1000);
            var device = new StreamReader(listener.AcceptTcpClient().GetStream());
            // Stopping the listener only refuses further connections, and the already accepted
            // stream stays open for the test to read.
            listener.Stop();
            return (new Command(tcp, new DeviceState(), new AppSettings()), device);
        }

        [Fact]
        public async Task Query_ThrowsWhenNoReplyComes()
        {
            var (command, _) = await ConnectAsync();

            // No reply is ever fed in, so the query must end with a TimeoutException rather than
            // wait forever.
            await Assert.ThrowsAsync<TimeoutException>(() => command.GetCurrentAsync());
        }

        [Fact]
        public async Task VerifiedRange_ThrowsWhenReadBackDiffers()
        {
            var (command, device) = await ConnectAsync();

            Task set = command.SendTransmitVoltageRangeAsync("20V", true);
            Assert.Equal(":VOLT:RANG 3", await device.ReadLineAsync());
            command.SetResponseData("OK");
            Assert.Equal(":VOLT:RANG?", await device.ReadLineAsync());
            // The read-back answers "2" after the set sent index 3, so the verified set fails
            // instead of completing.
            command.SetResponseData("2");

            await Assert.ThrowsAsync<InvalidOperationException>(() => set);
        }
    }
}
