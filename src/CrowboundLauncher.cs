/*
 * Starts a game launcher that keeps one copy running per Windows account, reads embedded settings
 * and an RSA public key, and passes a GameUpdater to a window. GameUpdater.Choose first picks the
 * newest intact release already unpacked under CrowboundVersions, falling back to the bundled
 * copy. It then fetches a signed latest.json from the update channel and checks its signature. A
 * newer release is downloaded, checked against the signed size and SHA-256, unpacked into a
 * staging folder and renamed into place. Recoverable failures fall back to the installed copy, and
 * GameInstallation.Play starts the game with the chosen server addresses and a launch ticket.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal static class Launcher
{
    internal const string GameTitle = "CrownBound Tactics";
    // Ensures only one application and updater runs for a Windows account.
    [STAThread]
    static void Main(string[] args)
    {
        WindowsIdentity identity = WindowsIdentity.GetCurrent();
        string account; try { account = identity.User.Value; } catch (NotImplementedException) { account = identity.Name; }
        // The name includes the account SID, or the account name where the runtime has none (Mono
        // throws NotImplementedException for User), and sits in the session-local namespace.
        using (Mutex launcher = new Mutex(false, "Local\\CrowboundTacticsBetaLauncher-" + account))
        {
            // With this flag present the wait below lasts up to 10000 ms. Otherwise the zero
            // timeout makes a second instance return at once, before the try, so it never calls
            // ReleaseMutex on a mutex it does not own.
            bool restarted = Array.IndexOf(args, "--após-atualização") >= 0;
            // Just applied update: give old process time to finish exiting.
            try { if (!launcher.WaitOne(restarted ? 10000 : 0)) return; }
            catch (AbandonedMutexException) { }
            // An AbandonedMutexException above still gives this process ownership, so startup goes
            // on and the finally below releases the mutex.
            try
            {
                // HTTPS support on older .NET 4 runtimes.
                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Both calls must come before any window is created in the process.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // A missing resource makes GetManifestResourceStream return null, and the
                // StreamReader constructor then throws ArgumentNullException, which the catch
                // below reports like any other startup error.
                LauncherSettings settings = LauncherSettings.Parse(ReadResource("Crowbound.Settings"));
                GameUpdater updater = new GameUpdater(
                    AppDomain.CurrentDomain.BaseDirectory,
                    settings,
                    ReadResource("Crowbound.PublicKey"));
                // "--teste-local" opens the same window in its local test mode.
                Application.Run(Array.IndexOf(args, "--teste-local") >= 0 ? new LauncherWindow(updater.Choose, true) : new LauncherWindow(updater));
            }
            catch (Exception error)
            {
                // Any exception thrown while reading settings, building the updater or running the
                // window ends up here as a single error box.
                MessageBox.Show(error.Message, GameTitle + " — Beta", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally { launcher.ReleaseMutex(); }
        }
    }

    static string ReadResource(string name)
    {
        using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(name)))
            return reader.ReadToEnd();
    }
}

/// <summary>
/// Property names are lowercase because JavaScriptSerializer matches them to the JSON keys by name.
/// </summary>
internal sealed class LauncherSettings
{
    public string version { get; set; }
    public string channel { get; set; }
    public string server { get; set; }
    internal static LauncherSettings Parse(string json)
    {
        LauncherSettings settings = new JavaScriptSerializer().Deserialize<LauncherSettings>(json);
        if (settings == null) throw new InvalidDataException("Configuração do atualizador inválida.");
        return settings;
    }
}

/// <summary>
/// payload holds base64 of the manifest JSON, and signature is base64 of the RSA signature over
/// those decoded bytes, as VerifyManifest checks.
/// </summary>
internal sealed class SignedRelease { public string payload { get; set; } public string signature { get; set; } }
internal sealed class ReleaseManifest
{
    public int format { get; set; } public string version { get; set; } public long size { get; set; }
    public string sha256 { get; set; } public string server { get; set; }
}
internal sealed class UpdateProgress
{
    internal readonly string Message;
    internal readonly long Downloaded, Total;
    internal UpdateProgress(string message, long downloaded = 0, long total = 0)
    { Message = message; Downloaded = downloaded; Total = total; }
    /// <summary>
    /// The product is computed in long before dividing: 50 of 200 bytes gives 25. A Total of zero
    /// or less reports 0 rather than dividing by zero.
    /// </summary>
    internal int Percent { get { return Total <= 0 ? 0 : (int)(Downloaded * 100 / Total); } }
}

internal class GameInstallation
{
    internal readonly string Directory;
    internal readonly Version Version;
    internal readonly string Server;
    internal GameInstallation(string directory, Version version, string server)
    { Directory = directory; Version = version; Server = server; }
    /// <summary>
    /// Keeps only scheme, host and port: a wss server on some host at port 8443 becomes https on
    /// that host and port 8443, with path, query and fragment dropped.
    /// </summary>
    internal virtual string AccountEndpoint
    { get { UriBuilder account = new UriBuilder(Server) { Scheme = "https", Path = "", Query = "", Fragment = "" }; return account.Uri.GetLeftPart(UriPartial.Authority); } }

    internal virtual void Play(string ticket)
    {
        ProcessStartInfo start = new ProcessStartInfo();
        start.FileName = Path.Combine(Directory, "Crowbound.exe");
        start.WorkingDirectory = Directory;
        // The URLs are not quoted; GameServer rejects whitespace, quotes and backslashes, so each
        // stays a single argument.
        start.Arguments = "-- --launcher-fullscreen --accounts-url=" + AccountEndpoint + " --casual-url=" + Server;
        // Shell execution must be off for EnvironmentVariables to be used, and the ticket goes
        // through the environment instead of the command line.
        start.UseShellExecute = false;
        start.EnvironmentVariables["CROWNBOUND_LAUNCH_TICKET"] = ticket;
        Process.Start(start);
    }
}

internal sealed class GameUpdater
{
    /// <summary>
    /// Extract requires the archive to hold exactly these four entries, and ValidFiles requires
    /// each one to be present and non-empty.
    /// </summary>
    static readonly string[] FileNames = new string[] { "Crowbound.exe", "Crowbound.pck", "Godot-LICENSE.txt", "Godot-COPYRIGHT.txt" };
    /// <summary>
    /// Bounds both the bytes ReadSmall accepts and the serializer's MaxJsonLength below.
    /// </summary>
    const int ManifestLimit = 8192;
    const long ArchiveLimit = 500L * 1024 * 1024;
    const long UnpackedLimit = 900L * 1024 * 1024;
    const string ManifestName = "latest.json";
    readonly GameInstallation bundled;
    readonly string versionsDirectory;
    readonly Uri channel;
    readonly string publicKey;
    readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = ManifestLimit };

    internal GameUpdater(string applicationDirectory, LauncherSettings settings, string publicKeyXml)
    {
        // Throws InvalidDataException on a malformed bundled version, which Main shows as a
        // startup error.
        Version bundledVersion = ParseVersion(settings.version);
        if (!Uri.TryCreate(settings.channel, UriKind.Absolute, out channel) ||
            (channel.Scheme != Uri.UriSchemeHttps && !(channel.IsLoopback && channel.Scheme == Uri.UriSchemeHttp)) ||
            channel.UserInfo.Length != 0 || channel.Query.Length != 0 || channel.Fragment.Length != 0 || !channel.AbsolutePath.EndsWith("/", StringComparison.Ordinal))
        {
            throw new InvalidDataException("O endereço de atualização HTTPS é inválido.");
        }
        bundled = new GameInstallation(applicationDirectory, bundledVersion, GameServer(settings.server));
        versionsDirectory = Path.Combine(applicationDirectory, "CrowboundVersions");
        publicKey = publicKeyXml;
    }

    internal GameInstallation Choose(CancellationToken cancel, Action<UpdateProgress> status)
    {
        // Assigned before the try so that a failure inside InstalledVersion still falls back to
        // the bundled copy.
        GameInstallation selected = bundled;
        try
        {
            selected = InstalledVersion();
            status(new UpdateProgress("Procurando atualizações…"));
            byte[] envelope = GetManifest(cancel);
            ReleaseManifest manifest = VerifyManifest(envelope);
            Version remote = ParseVersion(manifest.version);
            // Never downgrade from a compromised or rolled-back channel.
            int comparison = remote.CompareTo(selected.Version);
            if (comparison < 0) return selected;
            // Same version keeps the local files but takes the server address from the freshly
            // signed manifest.
            if (comparison == 0) return new GameInstallation(selected.Directory, selected.Version, GameServer(manifest.server));
            return Install(manifest, envelope, cancel, status);
        }
        catch (Exception error)
        {
            // Cancellation checks below raise OperationCanceledException, which is not in the
            // recoverable list, so it leaves Choose instead of falling back.
            if (!Recoverable(error)) throw;
            // Aborting a request on cancel surfaces as a WebException, which counts as
            // recoverable, so cancellation is checked before the fallback.
            cancel.ThrowIfCancellationRequested();
            status(new UpdateProgress("Atualização indisponível. Usando a versão instalada."));
            // Holds the message on screen for 950 ms; if cancel is signalled during the wait, the
            // next line throws.
            if (!cancel.WaitHandle.WaitOne(950)) return selected;
            cancel.ThrowIfCancellationRequested();
            return selected;
        }
    }

    // Recovers a newer update already installed before relaunch.
    GameInstallation InstalledVersion()
    {
        // Only directories whose names parse as a Version strictly newer than the current pick are
        // considered, so staging and retired folders are skipped. Enumeration order does not
        // matter because each candidate is compared against the best so far.
        GameInstallation selected = bundled;
        if (!Directory.Exists(versionsDirectory)) return selected;
        foreach (string directory in Directory.EnumerateDirectories(versionsDirectory))
        {
            string name = Path.GetFileName(directory);
            Version version;
            if (!Version.TryParse(name, out version) || version.CompareTo(selected.Version) <= 0 ||
                !File.Exists(Path.Combine(directory, ManifestName)) || !ValidFiles(directory)) continue;
            try
            {
                byte[] envelope;
                using (FileStream stream = File.OpenRead(Path.Combine(directory, ManifestName)))
                    envelope = ReadSmall(stream, CancellationToken.None);
                // The signature is checked again from the stored envelope, and the directory only
                // counts if the signed version equals the folder name; a bad folder is skipped
                // when its error is recoverable.
                ReleaseManifest manifest = VerifyManifest(envelope);
                if (manifest.version == name) selected = new GameInstallation(directory, version, GameServer(manifest.server));
            }
            catch (Exception error) { if (!Recoverable(error)) throw; }
        }
        return selected;
    }

    static bool Recoverable(Exception error)
    {
        // ArgumentException also covers ArgumentNullException, and FormatException covers
        // malformed base64.
        return error is IOException || error is InvalidDataException || error is WebException ||
            error is CryptographicException || error is FormatException || error is ArgumentException ||
            error is InvalidOperationException || error is UnauthorizedAccessException;
    }

    byte[] GetManifest(CancellationToken cancel)
    {
        HttpWebRequest request = CreateRequest(ManifestName);
        // Registering Abort lets cancellation break a blocked GetResponse or Read instead of
        // waiting for the timeouts.
        using (cancel.Register(request.Abort))
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        using (Stream input = response.GetResponseStream())
            return ReadSmall(input, cancel);
    }

    static byte[] ReadSmall(Stream stream, CancellationToken cancel)
    {
        byte[] buffer = new byte[1024];
        using (MemoryStream body = new MemoryStream())
        {
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) != 0)
            {
                cancel.ThrowIfCancellationRequested();
                // The check comes before writing: with 8000 bytes held, another 1024-byte chunk
                // makes 9024 and throws, so more than 8192 bytes are never kept.
                if (body.Length + count > ManifestLimit) throw new InvalidDataException("Manifesto de atualização grande demais.");
                body.Write(buffer, 0, count);
            }
            return body.ToArray();
        }
    }

    internal ReleaseManifest VerifyManifest(byte[] envelope)
    {
        SignedRelease signed = json.Deserialize<SignedRelease>(Encoding.UTF8.GetString(envelope));
        if (signed == null || String.IsNullOrEmpty(signed.payload) || String.IsNullOrEmpty(signed.signature))
            throw new InvalidDataException("Manifesto sem assinatura.");
        byte[] payload = Convert.FromBase64String(signed.payload);
        byte[] signature = Convert.FromBase64String(signed.signature);
        // The key is imported only from the embedded XML, and PersistKeyInCsp false keeps it out
        // of any stored key container.
        using (RSACryptoServiceProvider key = new RSACryptoServiceProvider(new CspParameters(24)))
        {
            key.PersistKeyInCsp = false;
            key.FromXmlString(publicKey);
            // The signature is checked over the decoded payload bytes before the payload is
            // parsed, so unsigned content is never deserialized into a manifest.
            if (!key.VerifyData(payload, CryptoConfig.MapNameToOID("SHA256"), signature)) throw new CryptographicException("Assinatura de atualização inválida.");
        }
        ReleaseManifest manifest = json.Deserialize<ReleaseManifest>(Encoding.UTF8.GetString(payload));
        // Requires format 1, a size from 1 byte to ArchiveLimit, and a sha256 of exactly 64 hex
        // digits.
        if (manifest == null || manifest.format != 1 || manifest.size <= 0 || manifest.size > ArchiveLimit ||
            !Regex.IsMatch(manifest.sha256 ?? String.Empty, @"\A[0-9a-fA-F]{64}\z")) throw new InvalidDataException("Manifesto de atualização inválido.");
        // Both calls only validate and throw; this guarantees the version is digits and dots
        // before Install and Download use it in a folder name and URL.
        ParseVersion(manifest.version);
        GameServer(manifest.server);
        return manifest;
    }

    // Stages release in a sibling of the live directory, then replaces it.
    GameInstallation Install(ReleaseManifest manifest, byte[] envelope, CancellationToken cancel, Action<UpdateProgress> status)
    {
        Directory.CreateDirectory(versionsDirectory);
        // Staging sits in the same parent as the target, so the later Directory.Move is a rename
        // within one volume.
        string staging = Path.Combine(versionsDirectory, "download-" + Guid.NewGuid().ToString("N"));
        // Naming the folder by version lets InstalledVersion find this release on the next launch.
        string target = Path.Combine(versionsDirectory, manifest.version);
        string retired = null;
        string archive = Path.Combine(staging, "game.zip");
        Directory.CreateDirectory(staging);
        try
        {
            Download(manifest, archive, cancel, status);
            status(new UpdateProgress("Instalando " + manifest.version + "…", manifest.size, manifest.size));
            Extract(archive, staging, cancel);
            // The archive is removed so the target holds only the four game files plus the
            // manifest.
            File.Delete(archive);
            // The signed envelope is kept so InstalledVersion can verify this folder again later.
            File.WriteAllBytes(Path.Combine(staging, ManifestName), envelope);
            cancel.ThrowIfCancellationRequested();
            if (Directory.Exists(target))
            {
                // An existing folder for this version is moved aside rather than deleted, so it
                // can be restored if the next move fails.
                retired = Path.Combine(versionsDirectory, "retired-" + Guid.NewGuid().ToString("N"));
                Directory.Move(target, retired);
            }
            try { Directory.Move(staging, target); }
            catch
            {
                if (retired != null) Directory.Move(retired, target);
                throw;
            }
            // Deletion errors are swallowed; a leftover retired folder does not parse as a Version
            // and is ignored by InstalledVersion.
            if (retired != null) DiscardDirectory(retired);
            return new GameInstallation(target, ParseVersion(manifest.version), GameServer(manifest.server));
        }
        finally { DiscardDirectory(staging); }
    }

    // Cleanup must not override the error that triggered offline fallback.
    static void DiscardDirectory(string directory)
    {
        if (Directory.Exists(directory))
        {
            try { Directory.Delete(directory, true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    void Download(ReleaseManifest manifest, string path, CancellationToken cancel, Action<UpdateProgress> status)
    {
        HttpWebRequest request = CreateRequest("releases/Crowbound-" + manifest.version + ".zip");
        string message = "Baixando " + manifest.version + "…";
        status(new UpdateProgress(message, 0, manifest.size));
        using (cancel.Register(request.Abort))
        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
        using (Stream input = response.GetResponseStream())
        using (FileStream output = File.Create(path))
        using (SHA256 hash = SHA256.Create())
        {
            // ContentLength is -1 when the server sends none, and then only the byte count and
            // hash checks below apply.
            if (response.ContentLength >= 0 && response.ContentLength != manifest.size) throw new InvalidDataException("O tamanho da atualização mudou.");
            byte[] buffer = new byte[128 * 1024];
            int count, reportedPercent = 0;
            long downloaded = 0;
            Stopwatch progress = Stopwatch.StartNew();
            while ((count = input.Read(buffer, 0, buffer.Length)) != 0)
            {
                cancel.ThrowIfCancellationRequested();
                downloaded += count;
                // Stops before writing anything past the signed size.
                if (downloaded > manifest.size) throw new InvalidDataException("O arquivo excede o tamanho assinado.");
                output.Write(buffer, 0, count);
                hash.TransformBlock(buffer, 0, count, buffer, 0);
                int percent = (int)(downloaded * 100 / manifest.size);
                // Reports when the whole percent changes or at least every 160 ms: of 1,000,000
                // bytes, the first 131,072-byte chunk gives 13.
                if (percent != reportedPercent || progress.ElapsedMilliseconds >= 160)
                {
                    reportedPercent = percent; progress.Restart();
                    status(new UpdateProgress(message, downloaded, manifest.size));
                }
            }
            hash.TransformFinalBlock(new byte[0], 0, 0);
            // ToString gives uppercase hex with dashes, so dashes are stripped and the comparison
            // below ignores case.
            string actual = BitConverter.ToString(hash.Hash).Replace("-", String.Empty);
            // The length check also catches a body that ended early.
            if (downloaded != manifest.size || !String.Equals(actual, manifest.sha256, StringComparison.OrdinalIgnoreCase))
                throw new CryptographicException("O pacote de atualização não passou na verificação.");
        }
    }

    static void Extract(string archive, string destination, CancellationToken cancel)
    {
        using (ZipArchive zip = ZipFile.OpenRead(archive))
        {
            long expected = 0;
            // With exactly four entries and each looked up by exact name, no other path in the
            // archive can be extracted.
            if (zip.Entries.Count != FileNames.Length) throw new InvalidDataException("Conteúdo de atualização inesperado.");
            foreach (string name in FileNames)
            {
                ZipArchiveEntry entry = zip.GetEntry(name);
                // Written as a subtraction to bound the running total: with 800 MiB already
                // counted, the next entry may declare at most 100 MiB.
                if (entry == null || entry.Length <= 0 || entry.Length > UnpackedLimit - expected) throw new InvalidDataException("Arquivo de atualização inválido.");
                expected += entry.Length;
                cancel.ThrowIfCancellationRequested();
                entry.ExtractToFile(Path.Combine(destination, name));
            }
        }
    }

    HttpWebRequest CreateRequest(string relative)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(channel, relative));
        // Redirects are off, so every request stays on the configured channel host. Timeout bounds
        // GetResponse at 9 s and ReadWriteTimeout each read at 16 s.
        request.AllowAutoRedirect = false;
        request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
        request.Timeout = 9000;
        request.ReadWriteTimeout = 16000;
        return request;
    }

    static bool ValidFiles(string directory)
    {
        foreach (string name in FileNames)
        {
            FileInfo file = new FileInfo(Path.Combine(directory, name));
            // Checks presence and non-zero length only; the archive hash is not checked again
            // here.
            if (!file.Exists || file.Length <= 0) return false;
        }
        return true;
    }

    static Version ParseVersion(string text)
    {
        // Accepts exactly three parts, each 0 or up to five digits without a leading zero:
        // "1.10.0" passes, "01.2.3" and "1.2" fail. Null is treated as empty and rejected.
        if (!Regex.IsMatch(text ?? String.Empty, @"\A(0|[1-9]\d{0,4})\.(0|[1-9]\d{0,4})\.(0|[1-9]\d{0,4})\z"))
            throw new InvalidDataException("Versão de jogo inválida.");
        return new Version(text);
    }

    static string GameServer(string value)
    {
        Uri server;
        // A null value makes TryCreate fail, so the regex is never run on null. Only wss addresses
        // without user info or fragment pass.
        if (!Uri.TryCreate(value, UriKind.Absolute, out server) || server.Scheme != "wss" ||
            server.UserInfo.Length != 0 || server.Fragment.Length != 0 || Regex.IsMatch(value, "[\\s\"\\\\]")) throw new InvalidDataException("Endereço da fila online inválido.");
        return server.AbsoluteUri;
    }
}
