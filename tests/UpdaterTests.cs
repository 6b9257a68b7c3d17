/*
 * Tests the game updater through a Channel fixture that serves signed manifests and zip archives
 * from a loopback server and has a bundled copy that reports version 1.0.0. Most tests publish a
 * release, call Choose, and check which installation wins. A newer, fully verified release is
 * installed under Versions. The bundled copy wins when the release is older, malformed, too large,
 * mismatched or unreachable. Other tests call VerifyManifest and the GameUpdater constructor
 * directly to see which envelopes and settings are refused, and with which exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Xunit;

public class UpdaterTests
{
    [Fact]
    public void ChooseDownloadsChecksAndInstallsANewerRelease()
    {
        using (Channel channel = new Channel())
        {
            // 1.1.0 is newer than the bundled 1.0.0, and the archive holds exactly the expected
            // names, so Choose downloads and installs it.
            channel.Publish("1.1.0", Channel.Archive(Channel.Names));
            GameInstallation game = channel.Choose();
            string target = Path.Combine(channel.Versions, "1.1.0");
            Assert.Equal(new Version(1, 1, 0), game.Version);
            Assert.Equal(target, game.Directory);
            // The server comes from the signed manifest, not from the settings' "casual" address
            // that the bundled copy keeps.
            Assert.Equal("wss://127.0.0.1:9/novo", game.Server);
            Assert.Equal("conteúdo de Crowbound.pck", File.ReadAllText(Path.Combine(target, "Crowbound.pck")));
            // Only the version folder remains under Versions, so nothing else is left behind by
            // the install.
            Assert.Equal(new[] { "1.1.0" }, Directory.GetDirectories(channel.Versions).Select(Path.GetFileName));
            // Progress reports arrive in order: the download report carries a positive total, and
            // the install report is last.
            Assert.Contains(channel.Progress, update => update.Message == "Baixando 1.1.0…" && update.Total > 0);
            Assert.Equal("Instalando 1.1.0…", channel.Progress.Last().Message);
            // The installed release is found again, with the channel gone, by its saved manifest.
            channel.Server.Dispose();
            Assert.Equal(target, channel.Choose().Directory);
        }
    }

    [Fact]
    public void SignedManifestIsRefusedWhenSignatureFormatOrHashTextIsWrong()
    {
        using (Channel channel = new Channel())
        {
            GameUpdater updater = channel.Updater();
            byte[] archive = Channel.Archive(Channel.Names);
            JavaScriptSerializer json = new JavaScriptSerializer();
            // Keeps a valid envelope's signature but swaps in a 1.2.0 payload, so the signature no
            // longer matches.
            SignedRelease tampered = json.Deserialize<SignedRelease>(Encoding.UTF8.GetString(Channel.Envelope(Channel.Payload("1.1.0", archive))));
            tampered.payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(Channel.Payload("1.2.0", archive)));
            Assert.Throws<CryptographicException>(() => updater.VerifyManifest(Encoding.UTF8.GetBytes(json.Serialize(tampered))));
            // The envelope is validly signed, so this refusal comes from the payload's format
            // number, not the signature.
            Assert.Throws<InvalidDataException>(() => updater.VerifyManifest(Channel.Envelope(Channel.Payload("1.1.0", archive, format: 2))));
            // 'g' is not a hex digit, so a 64-character sha256 field is still refused when its
            // text isn't hex.
            Assert.Throws<InvalidDataException>(() => updater.VerifyManifest(Channel.Envelope(Channel.Payload("1.1.0", archive, sha256: new string('g', 64)))));
            Assert.Equal("1.1.0", updater.VerifyManifest(Channel.Envelope(Channel.Payload("1.1.0", archive))).version);
        }
    }

    [Fact]
    public void ManifestOf8192BytesIsReadAndOneByteMoreIsRefused()
    {
        using (Channel channel = new Channel())
        {
            byte[] archive = Channel.Archive(Channel.Names);
            // Publish returns the manifest bytes, so padding by 8193 minus their length makes the
            // manifest one byte over 8192 and Choose keeps 1.0.0.
            int length = channel.Publish("1.1.0", archive).Length;
            channel.Files["GET /beta/latest.json"] = Channel.Envelope(Channel.Payload("1.1.0", archive), 8193 - length);
            Assert.Equal(new Version(1, 0, 0), channel.Choose().Version);
            channel.Files["GET /beta/latest.json"] = Channel.Envelope(Channel.Payload("1.1.0", archive), 8192 - length);
            Assert.Equal(new Version(1, 1, 0), channel.Choose().Version);
        }
    }

    [Fact]
    public void SettingsNeedThreePartVersionAndPlainWssServer()
    {
        // Only the public half of the key is passed, because these cases test the settings checks
        // rather than signatures.
        string key = new RSACryptoServiceProvider(512).ToXmlString(false);
        Func<string, string, LauncherSettings> settings = (version, server) => new LauncherSettings { version = version, channel = "http://127.0.0.1:9/beta/", server = server };
        Assert.NotNull(new GameUpdater(Path.GetTempPath(), settings("1.0.0", "wss://127.0.0.1:9/casual"), key));
        // "1.04.0" has three parts yet is refused, so a part with a leading zero counts as
        // malformed.
        Assert.Throws<InvalidDataException>(() => new GameUpdater(Path.GetTempPath(), settings("1.04.0", "wss://127.0.0.1:9/casual"), key));
        // Refuses a non-wss scheme and a wss address with a quote and trailing text.
        foreach (string server in new[] { "https://127.0.0.1:9/casual", "wss://127.0.0.1:9/casual\"--x" })
            Assert.Throws<InvalidDataException>(() => new GameUpdater(Path.GetTempPath(), settings("1.0.0", server), key));
    }

    [Fact]
    public void OlderReleaseIsIgnoredAndSameVersionKeepsFilesButTakesTheSignedServer()
    {
        using (Channel channel = new Channel())
        {
            // 0.9.0 is older than 1.0.0, so it is ignored and the server stays the one from the
            // settings.
            channel.Publish("0.9.0", Channel.Archive(Channel.Names));
            GameInstallation game = channel.Choose();
            Assert.Equal(new Version(1, 0, 0), game.Version);
            Assert.Equal("wss://127.0.0.1:9/casual", game.Server);
            // The same version keeps the bundled folder but takes the server from the signed
            // manifest, without fetching a .zip or creating Versions.
            channel.Publish("1.0.0", Channel.Archive(Channel.Names));
            game = channel.Choose();
            Assert.Equal(channel.Application, game.Directory);
            Assert.Equal("wss://127.0.0.1:9/novo", game.Server);
            Assert.False(channel.Server.Received(".zip"));
            Assert.False(Directory.Exists(channel.Versions));
        }
    }

    [Fact]
    public void UnreachableChannelFallsBackToTheBundledCopy()
    {
        using (Channel channel = new Channel())
        {
            // Disposing the loopback server before Choose makes the channel unreachable.
            channel.Server.Dispose();
            GameInstallation game = channel.Choose();
            Assert.Equal(channel.Application, game.Directory);
            Assert.Equal("Atualização indisponível. Usando a versão instalada.", channel.Progress.Last().Message);
        }
    }

    [Fact]
    public void InstalledVersionCountsOnlyWhenItsSignedVersionMatchesItsFolder()
    {
        using (Channel channel = new Channel())
        {
            channel.Server.Dispose();
            string folder = Path.Combine(channel.Versions, "1.2.0");
            Directory.CreateDirectory(folder);
            foreach (string name in Channel.Names) File.WriteAllText(Path.Combine(folder, name), name);
            // The folder is named 1.2.0 but its manifest is signed for 1.3.0, so it is skipped;
            // the server is already gone, so only local state counts.
            File.WriteAllBytes(Path.Combine(folder, "latest.json"), Channel.Envelope(Channel.Payload("1.3.0", new byte[] { 1 })));
            Assert.Equal(channel.Application, channel.Choose().Directory);
            File.WriteAllBytes(Path.Combine(folder, "latest.json"), Channel.Envelope(Channel.Payload("1.2.0", new byte[] { 1 })));
            // Once the signed version matches the folder, 1.2.0 beats the bundled 1.0.0.
            Assert.Equal(folder, channel.Choose().Directory);
        }
    }

    [Fact]
    public void ArchiveWithAnExtraOrAMissingEntryIsNotInstalled()
    {
        using (Channel channel = new Channel())
        {
            channel.Publish("1.1.0", Channel.Archive(Channel.Names.Concat(new[] { "extra.dll" }).ToArray()));
            Assert.Equal(channel.Application, channel.Choose().Directory);
            // Dropping the first name and adding an extra keeps the entry count the same, so
            // matching the count alone is not enough.
            channel.Publish("1.1.0", Channel.Archive(Channel.Names.Skip(1).Concat(new[] { "extra.dll" }).ToArray()));
            Assert.Equal(channel.Application, channel.Choose().Directory);
            // Neither refused archive leaves anything under Versions.
            Assert.Empty(Directory.GetFileSystemEntries(channel.Versions));
        }
    }

    [Fact]
    public void DownloadWhoseSizeOrHashDiffersFromTheSignedOneIsNotInstalled()
    {
        using (Channel channel = new Channel())
        {
            byte[] archive = Channel.Archive(Channel.Names);
            // The size is off by one; next, the hash is valid hex of the right length but wrong,
            // and both are refused.
            channel.Publish("1.1.0", archive, Channel.Payload("1.1.0", archive, size: archive.Length + 1));
            Assert.Equal(channel.Application, channel.Choose().Directory);
            channel.Publish("1.1.0", archive, Channel.Payload("1.1.0", archive, sha256: new string('a', 64)));
            Assert.Equal(channel.Application, channel.Choose().Directory);
            Assert.Empty(Directory.GetFileSystemEntries(channel.Versions));
        }
    }
}
