using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

// The tests share one display, one message loop at a time and fixed temporary folders.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A plain HTTP server on loopback for one test. It answers "METHOD /path" with the bytes the test
/// gives, or 404 for null, and records each request as "METHOD /path authorization body".
/// </summary>
sealed class Loopback : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    internal readonly string Address;
    internal readonly List<string> Requests = new List<string>();

    internal Loopback(Func<string, byte[]> answer)
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add(Address + "/");
        listener.Start();
        new Thread(delegate ()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                string route = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
                lock (Requests) Requests.Add(route + " " + context.Request.Headers["Authorization"] + " " + body);
                byte[] reply = answer(route);
                context.Response.StatusCode = reply == null ? 404 : 200;
                reply = reply ?? new byte[0];
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    internal bool Received(string text) { lock (Requests) return Requests.Any(request => request.Contains(text)); }

    public void Dispose() { listener.Close(); }
}

/// <summary>
/// A release channel and an application folder for GameUpdater, with a signing key made here.
/// </summary>
sealed class Channel : IDisposable
{
    static readonly RSACryptoServiceProvider Key = new RSACryptoServiceProvider(2048);
    internal static readonly string[] Names = { "Crowbound.exe", "Crowbound.pck", "Godot-LICENSE.txt", "Godot-COPYRIGHT.txt" };
    internal readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    internal readonly string Application = Path.Combine(Path.GetTempPath(), "crowbound-tests");
    internal readonly Loopback Server;
    internal readonly List<UpdateProgress> Progress = new List<UpdateProgress>();

    internal Channel()
    {
        if (Directory.Exists(Application)) Directory.Delete(Application, true);
        Directory.CreateDirectory(Application);
        Server = new Loopback(route => { byte[] file; return Files.TryGetValue(route, out file) ? file : null; });
    }

    internal string Versions { get { return Path.Combine(Application, "CrowboundVersions"); } }

    internal GameUpdater Updater(string channel = null)
    {
        LauncherSettings settings = new LauncherSettings { version = "1.0.0", channel = channel ?? Server.Address + "/beta/", server = "wss://127.0.0.1:9/casual" };
        return new GameUpdater(Application, settings, Key.ToXmlString(false));
    }

    internal GameInstallation Choose(string channel = null)
    {
        return Updater(channel).Choose(CancellationToken.None, Progress.Add);
    }

    internal static byte[] Archive(params string[] names)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                foreach (string name in names)
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open())) writer.Write("conteúdo de " + name);
            return stream.ToArray();
        }
    }

    internal static string Payload(string version, byte[] archive, string server = "wss://127.0.0.1:9/novo", int format = 1, long size = -1, string sha256 = null)
    {
        if (sha256 == null) using (SHA256 hash = SHA256.Create()) sha256 = BitConverter.ToString(hash.ComputeHash(archive)).Replace("-", "").ToLowerInvariant();
        return new JavaScriptSerializer().Serialize(new { format = format, version = version, size = size < 0 ? archive.Length : size, sha256 = sha256, server = server });
    }

    internal static byte[] Envelope(string payload, int padding = 0)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(payload);
        string signed = new JavaScriptSerializer().Serialize(new { payload = Convert.ToBase64String(bytes), signature = Convert.ToBase64String(Key.SignData(bytes, "SHA256")) });
        return Encoding.UTF8.GetBytes(signed + new string(' ', padding));
    }

    /// <summary>Serves the archive and its signed manifest; the payload defaults to the archive's own.</summary>
    internal byte[] Publish(string version, byte[] archive, string payload = null)
    {
        Files["GET /beta/releases/Crowbound-" + version + ".zip"] = archive;
        return Files["GET /beta/latest.json"] = Envelope(payload ?? Payload(version, archive));
    }

    public void Dispose() { Server.Dispose(); }
}

/// <summary>The installation a window test prepares: its accounts service is the test's, and Play records the ticket.</summary>
sealed class TestInstallation : GameInstallation
{
    readonly string accounts;
    internal string Ticket;
    internal TestInstallation(string accounts) : base(Path.GetTempPath(), new Version(1, 0, 0), "wss://127.0.0.1:9/casual") { this.accounts = accounts; }
    internal override string AccountEndpoint { get { return accounts; } }
    internal override void Play(string ticket) { Ticket = ticket; }
}

/// <summary>
/// Runs a launcher window as Main does, with Application.Run, and reaches its controls from the
/// test through the window's thread. Every window runs on one UI thread, one after another: under
/// Mono, WindowsFormsSynchronizationContext posts to the thread that first made one, so awaits in a
/// window on any later thread would never come back.
/// </summary>
sealed class Driven : IDisposable
{
    static readonly BlockingCollection<ThreadStart> Runs = new BlockingCollection<ThreadStart>();
    internal readonly LauncherWindow Window;
    readonly ManualResetEventSlim closed = new ManualResetEventSlim();

    static Driven()
    {
        Thread ui = new Thread(delegate () { foreach (ThreadStart run in Runs.GetConsumingEnumerable()) run(); }) { IsBackground = true };
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
    }

    internal Driven(GameInstallation game) : this(delegate () { Application.Run(new LauncherWindow(delegate { return game; })); }) { }

    internal Driven(ThreadStart run)
    {
        Runs.Add(delegate () { try { run(); } finally { closed.Set(); } });
        Stopwatch waited = Stopwatch.StartNew();
        while ((Window = Application.OpenForms.OfType<LauncherWindow>().FirstOrDefault(form => form.IsHandleCreated)) == null)
        {
            Assert.True(waited.ElapsedMilliseconds < 20000, "A janela não abriu.");
            Thread.Sleep(50);
        }
        // A window that never gets ready is closed, so the next test's window can run.
        try { Until(() => Field<Label>("downloadStatus").Text.EndsWith("pronta")); }
        catch { Dispose(); throw; }
    }

    internal T Field<T>(string name)
    {
        return (T)typeof(LauncherWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window);
    }

    internal T Ui<T>(Func<T> work) { return (T)Window.Invoke(work); }

    internal string Status { get { return Ui(() => Field<Label>("status").Text); } }

    internal void Until(Func<bool> condition)
    {
        Stopwatch waited = Stopwatch.StartNew();
        while (!Ui(condition))
        {
            Assert.True(waited.ElapsedMilliseconds < 20000, "Tempo esgotado; status: " + Field<Label>("status").Text);
            Thread.Sleep(50);
        }
    }

    /// <summary>Clicks without waiting, since a click may open a modal dialog.</summary>
    internal void Click(Button button) { Window.BeginInvoke((Action)button.PerformClick); }

    internal void SignIn(string email, string password)
    {
        Ui(() => { Field<TextBox>("email").Text = email; Field<TextBox>("password").Text = password; return true; });
        Click(Field<Button>("login"));
        Until(() => !Field<bool>("working"));
    }

    internal Form Dialog(string title)
    {
        Form dialog = null;
        Until(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == title && form.Visible)) != null);
        return dialog;
    }

    internal static T Find<T>(Form dialog, Func<T, bool> match) where T : Control
    {
        return dialog.Controls.OfType<T>().Single(match);
    }

    public void Dispose()
    {
        Window.Invoke((Action)Window.Close);
        closed.Wait(20000);
    }
}
