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
        [Fact]
        public void RangeIndexes_CoverBothEnds_AndUnknownNameGivesZero()
        {
            Assert.Equal("1", Command.CurrentRangeIndexOf("200pA"));
            Assert.Equal("B", Command.CurrentRangeIndexOf("1A"));
            Assert.Equal("0", Command.CurrentRangeIndexOf("5A"));
            Assert.Equal("1", Command.VoltageRangeIndexOf("0.2V"));
            Assert.Equal("4", Command.VoltageRangeIndexOf("200V"));
            Assert.Equal("0", Command.VoltageRangeIndexOf("2kV"));
        }

        // The test plays the MOTiV: it reads each line Command writes and hands the reply to
        // SetResponseData, as Main.ParseData does.
        private static async Task<(Command, StreamReader)> ConnectAsync()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var tcp = new TcpCommunication();
            await tcp.ConnectTcpAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 1000);
            var device = new StreamReader(listener.AcceptTcpClient().GetStream());
            listener.Stop();
            return (new Command(tcp, new DeviceState(), new AppSettings()), device);
        }

        [Fact]
        public async Task Query_ReturnsItsReply_AndThrowsWhenNoneComes()
        {
            var (command, device) = await ConnectAsync();

            Task<double> volts = command.GetVoltageAsync();
            Assert.Equal(":READ:VOLT?", await device.ReadLineAsync());
            command.SetResponseData("1.25");
            Assert.Equal(1.25, await volts);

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
            command.SetResponseData("2");

            await Assert.ThrowsAsync<InvalidOperationException>(() => set);
        }

        [Fact]
        public void ConfigManager_KeepsPrefilledRanges_WhenFileIsOlder()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "{ \"TcpIp\": \"127.0.0.1\", \"CalSettings\": { \"2V\": { \"CV_Source_2Porbe_TargetDac1\": \"1.5\" } } }");

            AppSettings settings = new ConfigManager(path).Settings;

            Assert.Equal("127.0.0.1", settings.TcpIp);
            Assert.Equal("1.5", settings.CalSettings["2V"].CV_Source_2Porbe_TargetDac1);
            Assert.Equal("100", settings.CalSettings["200V"].CV_Source_2Porbe_TargetDac1);
            File.Delete(path);
        }
    }
}
