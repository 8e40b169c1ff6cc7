using System;

/// <summary>
/// The test assembly plays the exe that uses the libraries: its App.config is the exe config,
/// and running its empty entry point once makes it the entry assembly of the test domain, which
/// the processor's COM log path is built from. Under Mono the serial stand-in is installed too.
/// </summary>
static class TestExe
{
    static bool s_entered;

    static void Main() { }

    public static void Enter()
    {
        if (!s_entered)
        {
            s_entered = true;
            AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestExe).Assembly.Location);
        }
        MonoSerialPort.Install();
    }
}
