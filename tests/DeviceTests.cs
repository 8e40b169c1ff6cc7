/*
 * Runs the photometer search and the command transfer against Device processes linked at serial
 * port names. The search scans the machine's ports, and the transfer writes a COM log beside the
 * entry assembly.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Pf12pDataObjects;
using PFTestComandProzessor;
using Xunit;

public class DeviceTests
{
    public DeviceTests()
    {
        // Before any port opens, this sets the entry assembly that the log path is built from and,
        // under Mono, installs the serial patches.
        TestExe.Enter();
    }

    [Fact]
    public void FindsThePhotometerButNotOnAnExcludedPort()
    {
        using (new Device("/dev/ttyUSB97", "--version 3.2.41 --test 1 --reset-conf 2 --method-set 9 --serial 1234"))
        using (new Device("/dev/ttyUSB98"))
        {
            // Only the first device gets version, serial and method set options, and the test
            // expects the search to report it alone.
            PF12Plus_DeviceInfo device = Assert.Single(PF12Plus_DeviceInfo.FindPF12Plus());
            Assert.Equal("/dev/ttyUSB97", device.ComPort);
            Assert.Equal("3.2.41 (9) T", device.FirmwareSymbol);
            Assert.Equal(2, device.ResetConf);
            Assert.Equal("SN: NPF12P1234\r\nFW: 3.2.41 (9) T", device.ToString());
        }
    }

    [Fact]
    public void SendsEachFrameAfterTheLastIsAcknowledgedAndRepeatsAnUnacknowledgedOne()
    {
        string log = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\..\\..\\..\\COM_Communication.log";
        File.Delete(log);
        var processor = new CPF12PlusTestUpdateProzessor();
        int accomplished = 0;
        processor.TestsSendingAccomplished += (sender, e) => accomplished++;

        // With --garble 3 the device answers the third frame with nak, so that frame is sent
        // twice.
        using (var stub = new Device("/dev/ttyUSB97", "--garble 3"))
        {
            PF12Plus_DeviceInfo device = Assert.Single(PF12Plus_DeviceInfo.FindPF12Plus());
            var percents = new List<float>();
            device.PropertyChanged += (sender, e) => { if (e.PropertyName == "PercentSend") percents.Add(device.PercentSend); };

            processor.SendDataToPF(new List<string> { "BUM", "STV;3", "SFTX;1;2;@ 5€", "SMNU;12;0;1;-1;Chlor", "RUM" }, device);
            Assert.False(processor.IsReady);
            Assert.False(device.IsUpdateEnabled);
            var clock = Stopwatch.StartNew();
            while (!processor.IsReady && clock.ElapsedMilliseconds < 10000)
                Thread.Sleep(10);

            Assert.Equal(new[] { "BUM", "STV;3", "SFTX;1;2;\x0e 5\x0f", "SFTX;1;2;\x0e 5\x0f", "SMNU;12;0;1;-1;Chlor", "RUM" }, stub.Frames);
            Assert.Equal(1, accomplished);
            // PercentSend rises by 1/5 for each acknowledged frame of the five, with the repeat
            // adding nothing, and returns to 0 at the end.
            Assert.Equal(new[] { 0.2f, 0.4f, 0.6f, 0.8f, 1f, 0f }, percents);
            Assert.True(processor.IsReady && device.IsUpdateEnabled);
            Assert.StartsWith("Fertig! ", device.Message);
            Assert.Equal(new[] { "Send: BUM", "Received: bum", "Send: STV;3", "Received: stv", "Send: SFTX;1;2;\x0e 5\x0f", "Received: nak",
                "Send: SFTX;1;2;\x0e 5\x0f", "Received: sftx", "Send: SMNU;12;0;1;-1;Chlor", "Received: smnu", "Send: RUM", "Received: rum" },
                File.ReadAllLines(log));
        }
    }
}
