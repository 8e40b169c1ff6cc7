using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using DataTier;
using Pf12pDataObjects;
using PFTestComandProzessor;

/// <summary>
/// Loads the tests, makes a release when one is possible, finds the photometers and sends the
/// current release to the first one.
/// </summary>
static class Program
{
    static void Main()
    {
        // What Mono's SerialPort lacks (stubs/); does nothing under .NET Framework.
        MonoSerialPort.Install();

        var tier = new CDataTier(ConfigurationManager.ConnectionStrings["PF12"].ConnectionString);
        foreach (PF12Plus_Test test in tier.Teste)
        {
            Console.WriteLine("{0,3} {1}", test.Number, test.localeName);
            foreach (PF12Plus_Methode method in test.Methods)
                Console.WriteLine("      " + method.Name);
        }
        if (tier.IsReleasePossible())
        {
            tier.CreateNewRelease(Environment.UserName);
            Console.WriteLine("Release " + tier.GetActualVersion() + " created");
        }

        PF12Plus_DeviceInfo device = PF12Plus_DeviceInfo.FindPF12Plus().FirstOrDefault();
        if (device == null)
        {
            Console.WriteLine("No photometer found");
            return;
        }
        Console.WriteLine("Photometer on " + device.ComPort + ": " + device);
        var processor = new CPF12PlusTestUpdateProzessor();
        processor.SendDataToPF(tier.GetActualReleaseVersion().Commands, device);
        while (!processor.IsReady)
            Thread.Sleep(50);
        Console.WriteLine(device.Message);
    }
}
