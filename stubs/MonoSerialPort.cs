// Stand-in for two pieces of the runtime's SerialPort that Mono 6.8 lacks, for code run under
// Mono (the tests and the example); under .NET Framework Install() does nothing.
// - ReceivedBytesThreshold is not implemented (its setter throws): here each port keeps its own,
//   1 until it is set.
// - Mono never raises DataReceived: here every opened port gets an event thread, as .NET
//   Framework has, that raises DataReceived while at least ReceivedBytesThreshold bytes wait,
//   until the port is closed or opened again.
// The runtime's methods are patched with Harmony (Lib.Harmony).
using System;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using HarmonyLib;

public static class MonoSerialPort
{
    static readonly ConditionalWeakTable<SerialPort, object> s_eventThreads = new ConditionalWeakTable<SerialPort, object>();
    static readonly ConditionalWeakTable<SerialPort, StrongBox<int>> s_thresholds = new ConditionalWeakTable<SerialPort, StrongBox<int>>();
    static readonly MethodInfo s_onDataReceived = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
    static bool s_installed;

    public static void Install()
    {
        if (s_installed || Type.GetType("Mono.Runtime") == null)
            return;
        s_installed = true;
        Harmony harmony = new Harmony("stubs.MonoSerialPort");
        PropertyInfo threshold = typeof(SerialPort).GetProperty("ReceivedBytesThreshold");
        harmony.Patch(threshold.GetGetMethod(), prefix: new HarmonyMethod(typeof(MonoSerialPort), nameof(GetThreshold)));
        harmony.Patch(threshold.GetSetMethod(), prefix: new HarmonyMethod(typeof(MonoSerialPort), nameof(SetThreshold)));
        harmony.Patch(typeof(SerialPort).GetMethod("Open"),
            postfix: new HarmonyMethod(typeof(MonoSerialPort), nameof(StartEventThread)));
    }

    static StrongBox<int> Threshold(SerialPort port)
    {
        return s_thresholds.GetValue(port, _ => new StrongBox<int>(1));
    }

    static bool GetThreshold(SerialPort __instance, ref int __result)
    {
        __result = Threshold(__instance).Value;
        return false;
    }

    static bool SetThreshold(SerialPort __instance, int value)
    {
        if (value <= 0)
            throw new ArgumentOutOfRangeException("value");
        Threshold(__instance).Value = value;
        return false;
    }

    static void StartEventThread(SerialPort __instance)
    {
        SerialPort port = __instance;
        object token = new object();
        s_eventThreads.Remove(port);
        s_eventThreads.Add(port, token);
        object[] args = { Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
            BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null) };
        new Thread(() =>
        {
            while (port.IsOpen && s_eventThreads.TryGetValue(port, out object current) && current == token)
            {
                if (port.BytesToRead >= port.ReceivedBytesThreshold)
                    s_onDataReceived.Invoke(port, args);
                else
                    Thread.Sleep(1);
            }
        }) { IsBackground = true, Name = "SerialPort events" }.Start();
    }
}
