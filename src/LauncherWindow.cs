/*
 * A borderless WinForms launcher that prepares a game installation in the background, signs the
 * player into an account service and starts the game with a server-issued ticket. On Shown, the
 * constructor runs the supplied prepare delegate on a worker thread, and Progress marshals each
 * report back to ShowUpdate on the UI thread. Account actions go through RunAuth, which uses the
 * working flag to allow one at a time, checks the returned session token and fills the signed-in
 * panel; Launch trades that token for a ticket. Every network call goes through Request, which
 * reads the endpoint from game, so game must be set before any of them run. RefreshButtons must
 * run after each change to working, launching, token or game, so that panels, buttons and footer
 * layout match that state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal sealed class LauncherWindow : Form
{
    private readonly LauncherMeter progress;
    private readonly Label downloadStatus, downloadSize, percentage, status, accountTitle, accountEmail;
    private readonly Panel credentials, signedIn;
    private readonly TextBox email, password;
    private readonly Button login, register, google, recovery, play, switchAccount, linkGoogle;
    private readonly Bitmap logo;
    /// <summary>
    /// Cancelled when the form starts closing; prepare, Request and the Google polling delay all
    /// observe it.
    /// </summary>
    private readonly CancellationTokenSource cancel = new CancellationTokenSource();
    private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = 65536 };
    /// <summary>
    /// Stays null until prepare finishes. While it is null, every account and play button stays
    /// disabled, and ShowUpdate keeps accepting progress.
    /// </summary>
    private GameInstallation game;
    /// <summary>
    /// An empty string means signed out. It is only assigned after RunAuth has checked the format,
    /// and Logout clears it.
    /// </summary>
    private string token = "";
    /// <summary>
    /// working allows only one account or launch action at a time. receivedUpdate records whether
    /// the last progress report had a known total size.
    /// </summary>
    private bool working, launching, receivedUpdate;

    /// <summary>
    /// DragWindow uses these two calls when the artwork or the logo is pressed with the left
    /// button.
    /// </summary>
    [DllImport("user32.dll")] private static extern bool ReleaseCapture();
    [DllImport("user32.dll")] private static extern IntPtr SendMessage(IntPtr window, int message, IntPtr wparam, IntPtr lparam);

    /// <summary>
    /// Uses updater.Choose as the prepare step and turns test mode off.
    /// </summary>
    internal LauncherWindow(GameUpdater updater) : this(updater.Choose, false)
    {
    }

    /// <summary>
    /// prepare gets the cancellation token and a progress callback and returns the ready
    /// installation. testMode only changes the title and status text and hides both Google buttons.
    /// </summary>
    internal LauncherWindow(Func<CancellationToken, Action<UpdateProgress>, GameInstallation> prepare, bool testMode = false)
    {
        logo = LauncherSkin.Artwork("Crowbound.Logo");
        Text = Launcher.GameTitle + (testMode ? " — Teste local" : " — Beta Online");
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        AutoScaleMode = AutoScaleMode.Dpi;
        AutoScaleDimensions = new SizeF(96, 96);
        ClientSize = new Size(1080, 640);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        BackColor = LauncherSkin.Panel;
        ForeColor = LauncherSkin.Ink;
        Font = new Font("Segoe UI", 10F);

        // The artwork fills the right 743x552 area, and the 88-pixel footer below it fills the
        // window height of 640.
        var artwork = new LauncherArtwork(); artwork.Bounds = new Rectangle(337, 0, 743, 552);
        Controls.Add(artwork); artwork.MouseDown += DragWindow;
        var minimize = new LauncherButton(false) { Text="–", AccessibleName="Minimizar", BackColor=LauncherSkin.Panel, Bounds=new Rectangle(654,13,34,32), Font=new Font("Segoe UI",15F) };
        var close = new LauncherButton(false) { Text="×", AccessibleName="Fechar launcher", BackColor=LauncherSkin.Panel, Bounds=new Rectangle(695,13,34,32), Font=new Font("Segoe UI",15F) };
        minimize.Click += delegate { WindowState = FormWindowState.Minimized; };
        close.Click += delegate { Close(); };
        artwork.Controls.AddRange(new Control[]{minimize, close});
        var emblem = new PictureBox { Bounds=new Rectangle(35,37,266,137), Image=logo, SizeMode=PictureBoxSizeMode.Zoom, AccessibleName=Launcher.GameTitle };
        emblem.MouseDown += DragWindow; Controls.Add(emblem);
        // Shows a text title in place of the picture when the logo artwork could not be loaded.
        if (logo == null) Controls.Add(Caption(Launcher.GameTitle, new Rectangle(34,87,267,42),19,LauncherSkin.Gold,true));
        Controls.Add(new Panel{Bounds=new Rectangle(38,183,261,1),BackColor=LauncherSkin.Line});
        accountTitle = Caption("Entre na sua conta",new Rectangle(38,207,264,41),19,LauncherSkin.Ink,true); Controls.Add(accountTitle);
        // The credentials and signedIn panels have the same bounds, and RefreshButtons shows
        // exactly one of them.
        credentials = new Panel { Bounds=new Rectangle(38,258,261,303), BackColor=LauncherSkin.Panel }; Controls.Add(credentials);
        email=Field(credentials,"E-mail",0,false); password=Field(credentials,"Senha",76,true);
        login=Action(credentials,"Entrar",new Rectangle(0,160,261,47),SignIn,true);
        register=Action(credentials,"Criar conta",new Rectangle(0,221,122,34),RegisterAccount);
        recovery=Action(credentials,"Esqueci a senha",new Rectangle(128,221,133,34),RecoverPassword);
        google=Action(credentials,"Entrar com Google",new Rectangle(0,264,261,34),delegate{ Google(false); }); google.Visible=!testMode;
        signedIn=new Panel{Bounds=new Rectangle(38,258,261,303),BackColor=LauncherSkin.Panel}; Controls.Add(signedIn);
        accountEmail=Caption("",new Rectangle(0,7,261,36),12,LauncherSkin.Muted); accountEmail.AutoEllipsis=true; signedIn.Controls.Add(accountEmail);
        switchAccount=Action(signedIn,"Trocar conta",new Rectangle(0,65,261,42),Logout);
        linkGoogle=Action(signedIn,"Vincular Google",new Rectangle(0,120,261,38),delegate{ Google(true); }); linkGoogle.Visible=!testMode;
        status = Caption(testMode ? "Contas de teste ficam neste computador." : "", new Rectangle(38,580,263,48),10,LauncherSkin.Muted); Controls.Add(status);

        var footer = new Panel { Bounds=new Rectangle(337,552,743,88), BackColor=Color.FromArgb(18,27,24) }; Controls.Add(footer);
        footer.Controls.Add(new Panel{Bounds=new Rectangle(0,0,743,1),BackColor=LauncherSkin.Line});
        downloadStatus = Caption("Preparando o jogo…", new Rectangle(25,11,440,27),12,LauncherSkin.Ink,true);
        downloadSize = Caption("", new Rectangle(25,56,485,23),9,LauncherSkin.Muted);
        percentage = Caption("", new Rectangle(456,12,54,26),11,LauncherSkin.Gold,true); percentage.TextAlign=ContentAlignment.MiddleRight;
        progress = new LauncherMeter { Bounds=new Rectangle(25,44,460,8) };
        footer.Controls.AddRange(new Control[]{downloadStatus,downloadSize,percentage,progress});
        play = Action(footer,"JOGAR",new Rectangle(531,16,187,57),Launch,true);
        play.Font=new Font("Segoe UI Semibold",17F); play.AccessibleName="Jogar";

        // Cancelling here stops the prepare step, pending requests and Google polling instead of
        // letting them finish after the window closes.
        FormClosing += delegate { cancel.Cancel(); };
        Disposed += delegate { if (logo != null) logo.Dispose(); };
        Shown += async delegate {
            // Created on the UI thread, so each Report from the worker thread is posted back to
            // ShowUpdate on the UI thread.
            IProgress<UpdateProgress> reporter = new Progress<UpdateProgress>(ShowUpdate);
            try { game = await Task.Run(delegate{ return prepare(cancel.Token, reporter.Report); });
                // The window may have closed during the await, so controls are only touched if it
                // still exists. The 100% label only appears if earlier reports had a known size.
                if(!IsDisposed){downloadStatus.Text="Versão "+game.Version+" pronta";progress.SetPercent(100);if(receivedUpdate)percentage.Text="100%";email.Focus();}
            }
            catch(OperationCanceledException){} catch(Exception exception){if(!IsDisposed)downloadStatus.Text=exception.Message;}
            finally{if(!IsDisposed)RefreshButtons();}
        };
        // On this first call game is null, so the play button is hidden, every action is disabled
        // and the bar spans the whole footer.
        RefreshButtons();
    }
    private void DragWindow(object sender, MouseEventArgs args)
    {
        if (args.Button != MouseButtons.Left) { return; }
        ReleaseCapture(); SendMessage(Handle, 0xA1, new IntPtr(2), IntPtr.Zero);
    }
    private void ShowUpdate(UpdateProgress update)
    {
        // Ignores reports that arrive after game is set, so they cannot overwrite the "ready"
        // text.
        if (IsDisposed || game != null) { return; }
        // A Total of zero or less means the size is unknown; then the percentage and size labels
        // stay blank.
        downloadStatus.Text = update.Message; receivedUpdate = update.Total > 0;
        progress.SetPercent(update.Percent); percentage.Text = receivedUpdate ? update.Percent + "%" : "";
        if (receivedUpdate)
        {
            var pt = System.Globalization.CultureInfo.GetCultureInfo("pt-BR");
            // Uses decimal megabytes with a pt-BR decimal comma; for example, Downloaded 12345678
            // and Total 50000000 display as "12,35 MB / 50,00 MB".
            downloadSize.Text = string.Format(pt, "{0:0.00} MB / {1:0.00} MB", update.Downloaded / 1000000D, update.Total / 1000000D);
        }
        else { downloadSize.Text = ""; }
    }
    private static Label Caption(string text, Rectangle bounds, int size, Color color, bool bold=false)
    { return new Label{Text=text,Bounds=bounds,ForeColor=color,TextAlign=ContentAlignment.MiddleLeft,Font=new Font(bold?"Segoe UI Semibold":"Segoe UI",size)}; }
    /// <summary>
    /// Adds a label at y, puts a framed panel 25 pixels below it, and places a borderless TextBox
    /// inside that panel. Only the TextBox is returned.
    /// </summary>
    private static TextBox Field(Control parent, string label, int y, bool secret)
    {
        parent.Controls.Add(Caption(label,new Rectangle(0,y,254,21),10,LauncherSkin.Muted,true));
        var shell=new Panel{Bounds=new Rectangle(1,y+25,259,43),BackColor=LauncherSkin.Field};
        // The frame turns gold while focus is inside the panel. The focus handlers below
        // invalidate the panel so it repaints.
        shell.Paint += delegate(object sender, PaintEventArgs args){ using(Pen pen=new Pen(shell.ContainsFocus ? LauncherSkin.Gold : LauncherSkin.Line)) args.Graphics.DrawRectangle(pen,0,0,shell.Width-1,shell.Height-1); };
        var field=new TextBox{Bounds=new Rectangle(12,10,235,23),UseSystemPasswordChar=secret,BackColor=LauncherSkin.Field,ForeColor=LauncherSkin.Ink,BorderStyle=BorderStyle.None,Font=new Font("Segoe UI",12F),AccessibleName=label,MaxLength=secret?128:254};
        // A click on the panel's padding moves focus into the text box.
        field.GotFocus+=delegate{shell.Invalidate();}; field.LostFocus+=delegate{shell.Invalidate();}; shell.MouseDown+=delegate{field.Focus();}; shell.Controls.Add(field); parent.Controls.Add(shell);
        return field;
    }
    private static Button Action(Control parent,string title,Rectangle area,Action callback,bool primary=false)
    { var button=new LauncherButton(primary) { Text=title, Bounds=area, BackColor=parent.BackColor }; button.Click += delegate{callback();}; parent.Controls.Add(button); return button; }
    private void RefreshButtons()
    {
        // Actions need the installation to be ready and no action to be running. Play also needs a
        // session token.
        bool enabled=!working && game!=null;
        bool authenticated=token.Length!=0;
        credentials.Visible=!authenticated;
        signedIn.Visible=authenticated;
        if(!authenticated)accountTitle.Text="Entre na sua conta";
        login.Enabled=register.Enabled=google.Enabled=recovery.Enabled=enabled;
        switchAccount.Enabled=linkGoogle.Enabled=enabled;
        play.Visible=game!=null; play.Enabled=enabled&&authenticated; play.Text=launching?"ABRINDO…":"JOGAR";
        // With play visible, the bar width is play.Left minus three times its left margin; with
        // 531 and 25 that gives 456, so the bar ends 50 pixels before the button. Otherwise the
        // bar fills the footer minus both margins.
        progress.Width=game!=null?play.Left-progress.Left*3:progress.Parent.ClientSize.Width-progress.Left*2;
        // The percentage label is right-aligned to the end of the bar, and the status text stops 8
        // pixels before the percentage.
        percentage.Left=progress.Right-percentage.Width;
        downloadStatus.Width=percentage.Left-downloadStatus.Left-8;
        // Enter triggers play when signed in, and login otherwise.
        AcceptButton=authenticated?play:login;
    }
    /// <summary>
    /// Opens a modal sign-up dialog, prefilled with the typed e-mail. The registration reply goes
    /// through RunAuth, so a valid token in it signs the player in right away.
    /// </summary>
    private void RegisterAccount()
    {
        using(var dialog=new Form{Text="Criar conta",ClientSize=new Size(430,306),StartPosition=FormStartPosition.CenterParent,FormBorderStyle=FormBorderStyle.FixedDialog,MinimizeBox=false,MaximizeBox=false,Font=Font,BackColor=BackColor,ForeColor=ForeColor,Icon=Icon})
        {
            TextBox address=AddAccountField(dialog,"E-mail",16,email.Text), handle=AddAccountField(dialog,"Apelido no jogo",75,""), secret=AddAccountField(dialog,"Senha",134,"");
            handle.MaxLength=18; secret.MaxLength=128; secret.UseSystemPasswordChar=true;
            var message=Caption("Use pelo menos 12 caracteres na senha.",new Rectangle(20,187,390,36),10,LauncherSkin.Muted); dialog.Controls.Add(message);
            var create=new LauncherButton(true){Bounds=new Rectangle(20,241,390,43),BackColor=BackColor,Text="Criar conta"}; dialog.Controls.Add(create); dialog.AcceptButton=create;
            create.Click+=async delegate {
                // Reads the values on the UI thread before the request moves to a worker thread.
                var fields=new{email=address.Text.Trim(),nickname=handle.Text.Trim(),password=secret.Text};
                create.Enabled=false;
                message.Text="Criando conta…";
                await RunAuth(delegate{ return Task.Run(delegate{ return Request("/v1/accounts",fields,"","POST"); }); }); if(dialog.IsDisposed)return;
                // A token means RunAuth succeeded. Otherwise RunAuth has put its error in status,
                // and that message is copied into the dialog.
                if(token.Length!=0)dialog.Close();else{message.Text=status.Text;create.Enabled=true;}
            };
            dialog.ShowDialog(this);
        }
    }
    /// <summary>
    /// A two-step modal: send asks the service for a code, and save submits the code with a new
    /// password. Only save closes the dialog, after copying the e-mail to the main form and the
    /// reply message to status.
    /// </summary>
    private void RecoverPassword()
    {
        using(var dialog=new Form{Text="Recuperar senha",ClientSize=new Size(430,300),StartPosition=FormStartPosition.CenterParent,FormBorderStyle=FormBorderStyle.FixedDialog,MinimizeBox=false,MaximizeBox=false,Font=Font,BackColor=BackColor,ForeColor=ForeColor})
        {
            TextBox address=AddAccountField(dialog,"E-mail",18,email.Text), code=AddAccountField(dialog,"Código recebido",87,""), nextPassword=AddAccountField(dialog,"Nova senha",156,"");
            code.MaxLength=64; nextPassword.MaxLength=128; nextPassword.UseSystemPasswordChar=true;
            Button send=new Button{Text="Enviar código",Bounds=new Rectangle(286,39,124,28)}, save=new Button{Text="Alterar senha",Bounds=new Rectangle(286,177,124,28)};
            var feedback=new Label{Bounds=new Rectangle(20,223,390,59),Text="O código chega no e-mail cadastrado."};
            dialog.Controls.AddRange(new Control[]{send,save,feedback});
            // Both buttons stay disabled while a request runs. Because Request throws when the
            // reply is not ok, the service's message or a network error appears in feedback.
            Func<string,object,bool,Task> submit=async delegate(string route,object data,bool close){ send.Enabled=save.Enabled=false; feedback.Text="Aguarde…"; try{ var result=await Task.Run(delegate{return Request(route,data,"","POST");}); if(dialog.IsDisposed)return; feedback.Text=Get(result,"message",""); if(close){email.Text=address.Text.Trim();status.Text=feedback.Text;dialog.Close();} }catch(Exception exception){if(!dialog.IsDisposed)feedback.Text=exception.Message;}finally{if(!dialog.IsDisposed)send.Enabled=save.Enabled=true;} };
            send.Click+=async delegate{ await submit("/v1/recovery",new{email=address.Text.Trim()},false); };
            save.Click+=async delegate{ await submit("/v1/recovery/complete",new{code=code.Text.Trim(),password=nextPassword.Text},true); };
            dialog.ShowDialog(this);
        }
    }
    /// <summary>
    /// Places a label at top and a text box 21 pixels below it. Callers override the default
    /// MaxLength of 254 where needed.
    /// </summary>
    private static TextBox AddAccountField(Form dialog,string label,int top,string value)
    { dialog.Controls.Add(new Label{Text=label,Bounds=new Rectangle(20,top,244,20)}); var field=new TextBox{Text=value,Bounds=new Rectangle(20,top+21,254,28),MaxLength=254,BackColor=LauncherSkin.Field,ForeColor=LauncherSkin.Ink,AccessibleName=label}; dialog.Controls.Add(field); return field; }
    private async void SignIn()
    {
        // Reads the fields before Task.Run, because controls must not be read from the worker
        // thread.
        string enteredEmail=email.Text.Trim(), enteredPassword=password.Text;
        await RunAuth(delegate{ return Task.Run(delegate{ return Request("/v1/sessions",new{email=enteredEmail,password=enteredPassword},"","POST"); }); });
    }
    /// <summary>
    /// With link set, the current token is sent as bearer; without it, the flow is a fresh sign-in.
    /// </summary>
    private async void Google(bool link)
    {
        await RunAuth(async delegate{
            string current=link?token:"";
            var start=await Task.Run(delegate{ return Request("/v1/google/start",new{link=link},current,"POST"); });
            var url=new Uri(Get(start,"url",""));
            // Only a plain https address on accounts.google.com with no user info is handed to the
            // shell.
            if(url.Scheme!="https"||url.Host!="accounts.google.com"||url.UserInfo.Length!=0)throw new InvalidDataException("Endereço do Google inválido.");
            var browser=new ProcessStartInfo(url.AbsoluteUri){UseShellExecute=true};
            Process.Start(browser);
            status.Text="Conclua a autorização do Google no seu navegador.";
            var parameter=new {state=Get(start,"state",""),proof=Get(start,"proof","")};
            // Polls every 2 seconds, up to 120 times (about four minutes). A reply that has no
            // "pending" key ends the loop, and RunAuth then checks it for a token. A reply that is
            // not ok makes Request throw, which also ends the loop.
            for(int index=0;index<120;index++)
            {
                // On close, this throws OperationCanceledException, and RunAuth swallows it
                // without a message.
                await Task.Delay(2000,cancel.Token);
                Dictionary<string,object> result=await Task.Run(delegate{ return Request("/v1/google/poll",parameter,"","POST"); });
                if(!result.ContainsKey("pending"))return result;
            }
            throw new InvalidOperationException("O login Google expirou.");
        });
    }
    private async Task RunAuth(Func<Task<Dictionary<string,object>>> work)
    {
        // Quietly does nothing while another action runs or before the installation is ready.
        if(working || game==null)return;
        working=true;
        RefreshButtons();
        status.Text="Verificando conta…";
        try
        {
            var result=await work(); if(IsDisposed)return;
            var value=Get(result,"token","");
            // The token must be exactly 64 lowercase hex characters; anything else is reported and
            // the player stays signed out.
            if(!Regex.IsMatch(value,"^[a-f0-9]{64}$"))throw new InvalidDataException("A conta não retornou uma sessão válida.");
            // The password field is cleared only after a successful sign-in.
            token=value; password.Clear();
            // A reply without a profile keeps the fallback title and the typed e-mail.
            object profileValue; result.TryGetValue("profile",out profileValue); Dictionary<string,object> profile=profileValue as Dictionary<string,object>;
            accountTitle.Text=Get(profile,"nickname","Sua conta");
            accountEmail.Text=Get(profile,"email",email.Text.Trim());
            status.Text="";
        }
        catch(OperationCanceledException){}catch(Exception exception){if(!IsDisposed)status.Text=exception.Message;}
        finally{working=false;if(!IsDisposed)RefreshButtons();}
    }
    private async void Launch()
    {
        // Does nothing while another action runs or when signed out.
        if(working || token.Length==0)return;
        // launching changes the play button's text to "ABRINDO…" until the attempt ends.
        working=true; launching=true;
        RefreshButtons();
        try
        {
            var authorization=await Task.Run(ApiTicket);
            string ticket=Get(authorization,"ticket","");
            // The ticket must have the same 64-hex form as the session token. A failure is shown
            // in status, and the player stays signed in.
            if(!Regex.IsMatch(ticket,"^[a-f0-9]{64}$"))throw new InvalidDataException("Autorização do jogo inválida.");
            if(!IsDisposed)game.Play(ticket);
        }
        catch(Exception exception){ if(!IsDisposed)status.Text=exception.Message; }
        finally{launching=false;working=false;if(!IsDisposed)RefreshButtons();}
    }
    /// <summary>
    /// Blocks the calling thread, and every caller runs it through Task.Run. It throws if the form
    /// is closing, and returns the parsed reply only when its "ok" field is true.
    /// </summary>
    private Dictionary<string,object> Request(string path,object data,string bearer="",string method="POST")
    {
        cancel.Token.ThrowIfCancellationRequested();
        var request=(HttpWebRequest)WebRequest.Create(game.AccountEndpoint+path);
        // Loopback endpoints skip the proxy. Each request gets 10-second timeouts and does not
        // follow redirects.
        if(request.RequestUri.IsLoopback)request.Proxy=null; request.Method=method; request.Timeout=10000; request.ReadWriteTimeout=10000; request.AllowAutoRedirect=false; request.ContentType="application/json";
        if(bearer.Length!=0)request.Headers[HttpRequestHeader.Authorization]="Bearer "+bearer;
        // A null data sends no body, as Logout's DELETE does. Any other object is sent as UTF-8
        // JSON.
        if(data!=null){byte[] payload=System.Text.Encoding.UTF8.GetBytes(json.Serialize(data));request.ContentLength=payload.Length;using(var stream=request.GetRequestStream())stream.Write(payload,0,payload.Length);}
        WebResponse response;
        try{response=request.GetResponse();}
        catch(WebException exception){if(exception.Response==null)throw new IOException("Serviço de contas indisponível.");response=exception.Response;}
        using(response)using(Stream responseStream=response.GetResponseStream())using(StreamReader reader=new StreamReader(responseStream))
        {
            // Reads at most 8192 characters. A reply that fills the whole buffer is rejected, so a
            // valid reply has at most 8191 characters.
            char[] buffer=new char[8192];int read=reader.ReadBlock(buffer,0,buffer.Length);if(read>=buffer.Length)throw new InvalidDataException("Resposta de conta inválida.");
            var value=json.DeserializeObject(new string(buffer,0,read)) as Dictionary<string,object>;object ok;
            // "ok" must be the boolean true; a string or a number fails. When the reply parsed as
            // an object, its own message is used as the error.
            if(value==null||!value.TryGetValue("ok",out ok)||!object.Equals(ok,true))throw new InvalidOperationException(value!=null?Get(value,"message","Não foi possível entrar."):"Resposta de conta inválida.");
            return value;
        }
    }
    /// <summary>
    /// Returns the value only when data is not null, the key exists and the value is a string. A
    /// number, null or nested object gives the fallback.
    /// </summary>
    private static string Get(Dictionary<string,object> data,string name,string fallback="")
    {
        object value;
        return data!=null&&data.TryGetValue(name,out value)&&value is string?(string)value:fallback;
    }
    /// <summary>
    /// Posts an empty JSON object with the session token as bearer.
    /// </summary>
    private Dictionary<string,object> ApiTicket() { return Request("/v1/launcher/ticket",new object(), token, "POST"); }
    private async void Logout()
    {
        // The token is cleared before the request, so the sign-in panel appears at once; the old
        // token is still used to end the session.
        string previous=token;
        token="";
        working=true;
        RefreshButtons();
        // Failures while ending the session are ignored, so the local sign-out always completes.
        try{await Task.Run(delegate{return Request("/v1/sessions/current",null,previous,"DELETE");});}catch(Exception){}finally{working=false;if(!IsDisposed){status.Text="Entre na sua conta para jogar.";RefreshButtons();}}
    }
}
