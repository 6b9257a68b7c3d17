/*
 * Drives the launcher window through Driven against a Loopback accounts service whose routes
 * answer canned JSON. Each test then checks the requests received, the status text, and controls
 * read by field name. Received requests appear as method and route, then a Bearer token once
 * signed in, then the JSON body. An unauthenticated request therefore shows two spaces before its
 * body. Controls are only read or changed inside Ui, and Until waits for a condition before the
 * asserts run. Later tests feed malformed replies to check which sessions, tickets and sign-in
 * URLs the launcher refuses.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class WindowTests
{
    /// <summary>
    /// Both values are 64 lowercase hex characters, the only shape the launcher accepts for
    /// sessions and tickets.
    /// </summary>
    const string Token = "0123456789abcdef0123456789abcdef0123456789abcdef0123456789abcdef";
    const string Ticket = "fedcba9876543210fedcba9876543210fedcba9876543210fedcba9876543210";

    /// <summary>
    /// Builds a successful sign-in reply carrying the given token and a profile; the default token
    /// is valid.
    /// </summary>
    static string Session(string token = Token)
    {
        return "{\"ok\":true,\"token\":\"" + token + "\",\"profile\":{\"nickname\":\"Ana\",\"email\":\"ana@exemplo.com\"}}";
    }

    /// <summary>The test's accounts service: each route answers the JSON the test gives, or 404.</summary>
    static Loopback Accounts(Func<string, string> answer)
    {
        return new Loopback(route => { string reply = answer(route); return reply == null ? null : Encoding.UTF8.GetBytes(reply); });
    }

    /// <summary>
    /// Routes missing from the map get null and so a 404.
    /// </summary>
    static Loopback Accounts(Dictionary<string, string> replies)
    {
        return Accounts(route => { string reply; return replies.TryGetValue(route, out reply) ? reply : null; });
    }

    [Fact]
    public void SignInShowsTheAccountAndDropsThePassword()
    {
        using (Loopback accounts = Accounts(new Dictionary<string, string> { { "POST /v1/sessions", Session() } }))
        using (Driven launcher = new Driven(new TestInstallation(accounts.Address)))
        {
            // The email is passed with surrounding spaces, and the recorded request shows it
            // trimmed.
            launcher.SignIn(" ana@exemplo.com ", "senha-longa-123");
            Assert.True(accounts.Received("POST /v1/sessions  {\"email\":\"ana@exemplo.com\",\"password\":\"senha-longa-123\"}"));
            Assert.Equal("Ana", launcher.Ui(() => launcher.Field<Label>("accountTitle").Text));
            // After sign-in the password box is emptied, and the signed-in panel shows with Play
            // enabled.
            Assert.Equal("", launcher.Ui(() => launcher.Field<TextBox>("password").Text));
            Assert.True(launcher.Ui(() => launcher.Field<Panel>("signedIn").Visible && launcher.Field<Button>("play").Enabled));
        }
    }

    [Fact]
    public void CreateAccountSendsTheDialogFieldsAndSignsIn()
    {
        using (Loopback accounts = Accounts(new Dictionary<string, string> { { "POST /v1/accounts", Session() } }))
        using (Driven launcher = new Driven(new TestInstallation(accounts.Address)))
        {
            // Register opens a dialog titled "Criar conta", whose boxes are found by their
            // AccessibleName.
            launcher.Click(launcher.Field<Button>("register"));
            Form dialog = launcher.Dialog("Criar conta");
            launcher.Ui(() =>
            {
                Driven.Find<TextBox>(dialog, box => box.AccessibleName == "E-mail").Text = "ana@exemplo.com";
                // The nickname is padded but sent trimmed in the request body.
                Driven.Find<TextBox>(dialog, box => box.AccessibleName == "Apelido no jogo").Text = " Ana ";
                Driven.Find<TextBox>(dialog, box => box.AccessibleName == "Senha").Text = "senha-longa-123";
                Driven.Find<Button>(dialog, button => button.Text == "Criar conta").PerformClick();
                return true;
            });
            // The dialog closes after the account call succeeds, so waiting for that orders the
            // asserts after the request.
            launcher.Until(() => dialog.IsDisposed);
            Assert.True(accounts.Received("POST /v1/accounts  {\"email\":\"ana@exemplo.com\",\"nickname\":\"Ana\",\"password\":\"senha-longa-123\"}"));
            Assert.Equal("ana@exemplo.com", launcher.Ui(() => launcher.Field<Label>("accountEmail").Text));
        }
    }

    [Fact]
    public void RecoverPasswordSendsTheCodeRequestThenTheNewPassword()
    {
        Dictionary<string, string> replies = new Dictionary<string, string> {
            { "POST /v1/recovery", "{\"ok\":true,\"message\":\"Código enviado.\"}" },
            { "POST /v1/recovery/complete", "{\"ok\":true,\"message\":\"Senha alterada.\"}" } };
        using (Loopback accounts = Accounts(replies))
        using (Driven launcher = new Driven(new TestInstallation(accounts.Address)))
        {
            launcher.Click(launcher.Field<Button>("recovery"));
            Form dialog = launcher.Dialog("Recuperar senha");
            // The feedback label is found by its initial hint text and held by reference, so Until
            // can watch it after the text changes.
            Label feedback = Driven.Find<Label>(dialog, label => label.Text == "O código chega no e-mail cadastrado.");
            launcher.Ui(() =>
            {
                Driven.Find<TextBox>(dialog, box => box.AccessibleName == "E-mail").Text = "ana@exemplo.com";
                Driven.Find<Button>(dialog, button => button.Text == "Enviar código").PerformClick();
                return true;
            });
            // The second step starts only once the first reply's message shows in the dialog.
            launcher.Until(() => feedback.Text == "Código enviado.");
            launcher.Ui(() =>
            {
                Driven.Find<TextBox>(dialog, box => box.AccessibleName == "Código recebido").Text = "123456";
                Driven.Find<TextBox>(dialog, box => box.AccessibleName == "Nova senha").Text = "nova-senha-segura";
                Driven.Find<Button>(dialog, button => button.Text == "Alterar senha").PerformClick();
                return true;
            });
            launcher.Until(() => dialog.IsDisposed);
            Assert.True(accounts.Received("POST /v1/recovery  {\"email\":\"ana@exemplo.com\"}"));
            Assert.True(accounts.Received("POST /v1/recovery/complete  {\"code\":\"123456\",\"password\":\"nova-senha-segura\"}"));
            // The final message goes to the main window's status, and the email is carried into
            // its email box.
            Assert.Equal("Senha alterada.", launcher.Status);
            Assert.Equal("ana@exemplo.com", launcher.Ui(() => launcher.Field<TextBox>("email").Text));
        }
    }

    [Fact]
    public void SignOutEndsTheSessionOnTheServer()
    {
        using (Loopback accounts = Accounts(new Dictionary<string, string> { { "POST /v1/sessions", Session() } }))
        using (Driven launcher = new Driven(new TestInstallation(accounts.Address)))
        {
            launcher.SignIn("ana@exemplo.com", "senha-longa-123");
            // Switching accounts sends a DELETE for the current session with its Bearer token,
            // then shows the credentials panel with Play disabled.
            launcher.Click(launcher.Field<Button>("switchAccount"));
            launcher.Until(() => launcher.Status == "Entre na sua conta para jogar.");
            Assert.True(accounts.Received("DELETE /v1/sessions/current Bearer " + Token));
            Assert.True(launcher.Ui(() => launcher.Field<Panel>("credentials").Visible && !launcher.Field<Button>("play").Enabled));
        }
    }

    [Fact]
    public void PlayHandsTheServersTicketToTheGame()
    {
        using (Loopback accounts = Accounts(new Dictionary<string, string> {
            { "POST /v1/sessions", Session() }, { "POST /v1/launcher/ticket", "{\"ok\":true,\"ticket\":\"" + Ticket + "\"}" } }))
        {
            TestInstallation game = new TestInstallation(accounts.Address);
            using (Driven launcher = new Driven(game))
            {
                launcher.SignIn("ana@exemplo.com", "senha-longa-123");
                launcher.Click(launcher.Field<Button>("play"));
                // The ticket reaches the game installation only after the ticket request, which
                // carries the session token and an empty JSON body.
                launcher.Until(() => game.Ticket != null);
                Assert.Equal(Ticket, game.Ticket);
                Assert.True(accounts.Received("POST /v1/launcher/ticket Bearer " + Token + " {}"));
            }
        }
    }

    [Fact]
    public void LinkGoogleSendsTheSessionAndRefusesAUrlOffAccountsGoogleCom()
    {
        // The URL's host only begins with accounts.google.com and belongs to another domain, so
        // the launcher must refuse it.
        using (Loopback accounts = Accounts(new Dictionary<string, string> { { "POST /v1/sessions", Session() },
            { "POST /v1/google/start", "{\"ok\":true,\"url\":\"https://accounts.google.com.exemplo.com/auth\",\"state\":\"s\",\"proof\":\"p\"}" } }))
        using (Driven launcher = new Driven(new TestInstallation(accounts.Address)))
        {
            launcher.SignIn("ana@exemplo.com", "senha-longa-123");
            launcher.Click(launcher.Field<Button>("linkGoogle"));
            // Waits for the private working flag to clear, which marks the end of the Google start
            // request.
            launcher.Until(() => !launcher.Field<bool>("working"));
            Assert.True(accounts.Received("POST /v1/google/start Bearer " + Token + " {\"link\":true}"));
            Assert.Equal("Endereço do Google inválido.", launcher.Status);
            // After the refusal, no poll request is ever sent.
            Assert.False(accounts.Received("/v1/google/poll"));
        }
    }

    [Fact]
    public void TestModeSwitchOpensTheWindowWithoutGoogle()
    {
        // Main is private and static, so it is found by reflection and run with the
        // "--teste-local" switch inside Driven's delegate.
        MethodInfo main = typeof(Launcher).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        using (Driven launcher = new Driven(delegate () { main.Invoke(null, new object[] { new[] { "--teste-local" } }); }))
        {
            // Test mode adds a title suffix and its own status, and shows the login button while
            // hiding the Google one.
            Assert.EndsWith(" — Teste local", launcher.Ui(() => launcher.Window.Text));
            Assert.Equal("Contas de teste ficam neste computador.", launcher.Status);
            Assert.True(launcher.Ui(() => launcher.Field<Button>("login").Visible && !launcher.Field<Button>("google").Visible));
        }
    }

    [Fact]
    public void AccountReplyCountsOnlyWhenOkIsTrueAndItIsUnder8192Characters()
    {
        // The reply variable is captured by the lambda, so each step can change the service's
        // answer without restarting it.
        string reply = null;
        using (Loopback accounts = Accounts(route => reply))
        using (Driven launcher = new Driven(new TestInstallation(accounts.Address)))
        {
            // ok as the string "true" rather than a boolean does not count as success, so a
            // generic failure is shown.
            reply = Session().Replace("\"ok\":true", "\"ok\":\"true\"");
            launcher.SignIn("ana@exemplo.com", "senha-longa-123");
            Assert.Equal("Não foi possível entrar.", launcher.Status);
            // With ok false, the server's own message becomes the status.
            reply = "{\"ok\":false,\"message\":\"Conta bloqueada.\"}";
            launcher.SignIn("ana@exemplo.com", "senha-longa-123");
            Assert.Equal("Conta bloqueada.", launcher.Status);
            // Seven characters frame the padding: "x":"…",
            reply = Session().Insert(1, "\"x\":\"" + new string('x', 8192 - 7 - Session().Length) + "\",");
            launcher.SignIn("ana@exemplo.com", "senha-longa-123");
            Assert.Equal("Resposta de conta inválida.", launcher.Status);
            // The token field stays empty because none of the refused replies left a session.
            Assert.Equal("", launcher.Ui(() => launcher.Field<string>("token")));
        }
    }

    [Fact]
    public void SessionsAndTicketsMustBe64LowercaseHex()
    {
        // The uppercase token fails the lowercase-hex rule, so sign-in is refused.
        string session = Session(Token.ToUpperInvariant());
        // Any route other than sign-in answers a ticket one character short, 63 hex digits.
        using (Loopback accounts = Accounts(route => route == "POST /v1/sessions" ? session : "{\"ok\":true,\"ticket\":\"" + Ticket.Substring(1) + "\"}"))
        {
            TestInstallation game = new TestInstallation(accounts.Address);
            using (Driven launcher = new Driven(game))
            {
                launcher.SignIn("ana@exemplo.com", "senha-longa-123");
                Assert.Equal("A conta não retornou uma sessão válida.", launcher.Status);
                // With a valid session restored, Play gets the short ticket, which is refused, and
                // the game never receives one.
                session = Session();
                launcher.SignIn("ana@exemplo.com", "senha-longa-123");
                launcher.Click(launcher.Field<Button>("play"));
                launcher.Until(() => !launcher.Field<bool>("working"));
                Assert.Equal("Autorização do jogo inválida.", launcher.Status);
                Assert.Null(game.Ticket);
            }
        }
    }
}
