/*
 * Starts the Python scripts under stubs as child processes: a database server on a free port and a
 * serial device. Each counts as started once it prints "ready", is killed on Dispose, and then has
 * its files deleted. Database also reads rows directly, and Device returns the frames it recorded.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// A stand-in of stubs/ run as a child process, from its "ready" line until Dispose.
/// </summary>
class StandIn : IDisposable
{
    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    readonly Process m_process;

    static string FindRoot(string dir)
    {
        // Walks upward to the first directory containing stubs. TrimEnd drops the trailing slash,
        // since otherwise GetDirectoryName would return the same directory.
        return Directory.Exists(Path.Combine(dir, "stubs")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
    }

    public StandIn(string script, string arguments)
    {
        var info = new ProcessStartInfo("python3", Path.Combine(Root, "stubs", script) + " " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };
        // Keeps a library preloaded into the test host out of the python process.
        info.EnvironmentVariables.Remove("LD_PRELOAD");
        m_process = Process.Start(info);
        // Blocks until the first output line, so callers use the process only once it is ready.
        if (m_process.StandardOutput.ReadLine() != "ready")
            throw new InvalidOperationException(script + " did not start");
    }

    public virtual void Dispose()
    {
        m_process.Kill();
        // Waits for the exit so that the deletes in subclasses follow the process's end.
        m_process.WaitForExit();
    }
}

/// <summary>
/// The SQL Server stand-in on a free port, with a new database made from the schema and the
/// sample data.
/// </summary>
sealed class Database : StandIn
{
    public readonly string ConnectionString;
    readonly string m_file;

    Database(int port, string file) : base("tds_server.py", string.Format("--port {0} --db {1} --schema {2} --data {3}",
        port, file, Path.Combine(Root, "001_DataTier/sql/schema.sql"), Path.Combine(Root, "001_DataTier/sql/sample_data.sql")))
    {
        m_file = file;
        ConnectionString = "Data Source=127.0.0.1," + port + ";Initial Catalog=MN_I_PF_Testmanagement;User ID=pf;Password=pf";
    }

    public Database() : this(FreePort(), Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite")) { }

    static int FreePort()
    {
        // Port 0 lets the system choose a free port. The listener stops so the server can bind
        // that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public List<object[]> Rows(string sql)
    {
        var rows = new List<object[]>();
        using (var conn = new SqlConnection(ConnectionString))
        using (var cmd = new SqlCommand(sql, conn))
        {
            conn.Open();
            using (SqlDataReader reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // Each row is an object array in column order.
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
        }
        return rows;
    }

    public override void Dispose()
    {
        base.Dispose();
        File.Delete(m_file);
    }
}

/// <summary>
/// The device stand-in, linked at the given port name, recording the frames it receives.
/// </summary>
sealed class Device : StandIn
{
    readonly string m_link, m_record;

    Device(string link, string record, string options) : base("pf12_device.py", "--link " + link + " --record " + record + " " + options)
    {
        m_link = link;
        m_record = record;
    }

    public Device(string link, string options = "") : this(link, Path.GetTempFileName(), options) { }

    public string[] Frames
    {
        get { return File.ReadAllLines(m_record); }
    }

    public override void Dispose()
    {
        base.Dispose();
        File.Delete(m_link);
        File.Delete(m_record);
    }
}
