/*
 * Drives a fixed-size sign-in window through three panels (login, registration, email
 * verification) while polling the server every ten seconds and showing its status. The sign-in,
 * registration, verification, resend and email-change actions run through RunAsync, which allows
 * one action at a time and shows the busy ring; results appear through ShowMessage. Code id,
 * address, resend cooldown and count come from the session's ManageVerificationAsync answers via
 * ApplyVerification. A verification the session still holds reopens that step at launch. Complete
 * raises Authenticated at most once: after a successful login, after a verified code and login, or
 * when a stored session becomes valid.
 */
using System.Net.Mail;
using FenmeNex.Client.Native;
using FenmeNex.Client.Services;
using FenmeNex.Contracts.Auth;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using VirtualKey = Windows.System.VirtualKey;

namespace FenmeNex.Client.Views;

/// <summary>
/// Sign-in, account creation and email verification, with a live server status line.
/// </summary>
public sealed partial class LoginWindow : Window
{
    /// <summary>
    /// The current step decides which panel is visible and which action Enter runs.
    /// </summary>
    private enum Step { Login, Register, Verify }

    private const int WindowWidth = 440, WindowHeight = 680;
    private readonly AuthSessionManager _session;
    private readonly ServerStatusProbe _probe;
    private readonly DispatcherQueueTimer _statusTimer;
    private readonly DispatcherQueueTimer _cooldownTimer;
    private readonly GlassBackdrop _glassBackdrop = new();
    private Step _step;
    /// <summary>
    /// _busy guards RunAsync and _probing stops status polls from overlapping. _closed stops late
    /// async continuations from touching the closed window. _authenticated makes Complete fire only
    /// once.
    /// </summary>
    private bool _busy, _probing, _closed, _authenticated;
    /// <summary>
    /// A null _verificationId means the code id is not known locally and must be fetched from the
    /// session before verifying.
    /// </summary>
    private string? _verificationId;
    private string _verificationEmail = "";
    // Password typed in this window: signs in as soon as the code is accepted.
    private string? _verificationPassword;
    /// <summary>
    /// _resendAt is the UTC instant after which a resend is allowed, and MinValue means no wait. A
    /// null _resendsRemaining means the count is unknown, and 0 disables resending.
    /// </summary>
    private DateTimeOffset _resendAt = DateTimeOffset.MinValue;
    private int? _resendsRemaining;

    /// <summary>Raised once the user holds a valid session.</summary>
    public event EventHandler? Authenticated;

    public LoginWindow(AuthSessionManager session, ServerStatusProbe probe)
    {
        InitializeComponent();
        WindowBrand.Apply(this);
        _session = session;
        _probe = probe;
        _glassBackdrop.SetDarkness(0.055);
        SystemBackdrop = _glassBackdrop;
        ExtendsContentIntoTitleBar = true;
        SetTitleBar(LoginTitleBar);
        Title = "Melralix — Connexion";
        ConfigureWindow();
        // handledEventsToo is true, so Enter still reaches OnFieldKeyDown when a text box has
        // already handled the key.
        Root.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnFieldKeyDown), true);

        _statusTimer = DispatcherQueue.CreateTimer();
        _statusTimer.Interval = TimeSpan.FromSeconds(10);
        _statusTimer.Tick += (_, _) => _ = RefreshServerStatusAsync();
        _cooldownTimer = DispatcherQueue.CreateTimer();
        _cooldownTimer.Interval = TimeSpan.FromSeconds(1);
        _cooldownTimer.Tick += (_, _) => UpdateResendButton();
        // Closing sets _closed first, so async work that finishes afterwards returns without
        // touching controls or raising Authenticated.
        Closed += (_, _) =>
        {
            _closed = true;
            _statusTimer.Stop();
            _cooldownTimer.Stop();
        };
        _statusTimer.Start();
        _ = RefreshServerStatusAsync();

        // A verification left pending at the last start reopens that step.
        if (_session.PendingVerificationId is not null) _ = RunAsync(() => OpenVerificationAsync(null, "", null));
        else ShowStep(Step.Login);
    }

    private void ConfigureWindow()
    {
        var handle = Win32Window.GetHwnd(this);
        AppWindow.TitleBar.ButtonBackgroundColor = Colors.Transparent;
        AppWindow.TitleBar.ButtonInactiveBackgroundColor = Colors.Transparent;
        AppWindow.TitleBar.ButtonForegroundColor = Colors.White;
        AppWindow.TitleBar.ButtonInactiveForegroundColor = ColorHelper.FromArgb(140, 255, 255, 255);
        if (AppWindow.Presenter is OverlappedPresenter presenter) presenter.IsMaximizable = false;
        Win32Window.EnableDwmCornerRounding(handle);
        AppWindow.Resize(new SizeInt32(WindowWidth, WindowHeight));
        var area = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        // Centres the window in the work area of its display, or of the primary display if none is
        // found. It clamps to the top-left when the area is smaller than the window; for example,
        // a 1920×1040 area gives X 740 and Y 180.
        AppWindow.Move(new PointInt32(
            area.X + Math.Max(0, (area.Width - WindowWidth) / 2),
            area.Y + Math.Max(0, (area.Height - WindowHeight) / 2)));
    }

    private async Task RefreshServerStatusAsync()
    {
        // Skips when a probe is still running or the window is closed, so timer ticks never stack
        // requests.
        if (_probing || _closed) return;
        _probing = true;
        try
        {
            var available = await _probe.IsAvailableAsync();
            if (_closed) return;
            ServerStatusText.Text = available ? "Serveur en ligne" : "Serveur indisponible — nouvel essai dans quelques secondes";
            ServerStatusDot.Background = new SolidColorBrush(available
                ? ColorHelper.FromArgb(255, 46, 204, 113)
                : ColorHelper.FromArgb(255, 255, 64, 54));
            // A stored session the start could not confirm (server unreachable) resumes once the server answers.
            if (available && !_busy && _session.IsAuthenticated && await _session.GetValidAccessTokenAsync() is not null) Complete();
        }
        finally { _probing = false; }
    }

    private async void OnLogin(object sender, RoutedEventArgs e) => await RunAsync(async () =>
    {
        var email = LoginEmailBox.Text.Trim();
        var password = LoginPasswordBox.Password;
        if (!IsEmail(email)) { ShowMessage("Entre une adresse e-mail valide.", true); return; }
        if (password.Length == 0) { ShowMessage("Entre ton mot de passe.", true); return; }
        var pendingBefore = _session.PendingVerificationId;
        var (ok, message) = await _session.LoginAsync(email, password);
        if (ok) { Complete(); return; }
        var pending = _session.PendingVerificationId;
        // LoginAsync keeps the pending handle of an unverified account; if it is the one already stored,
        // only the server knows whether it belongs to this address.
        var unverified = pending is not null && (pending != pendingBefore
            || string.Equals(email, _verificationEmail.Length > 0 ? _verificationEmail : (await _session.ManageVerificationAsync()).Email, StringComparison.OrdinalIgnoreCase));
        // An unverified account opens the verify step with the typed password, so a correct code
        // signs in directly. Any other failure only shows the message.
        if (unverified) await OpenVerificationAsync(null, email, password, message);
        else ShowMessage(Or(message, "Connexion impossible."), true);
    });

    private async void OnRegister(object sender, RoutedEventArgs e) => await RunAsync(async () =>
    {
        var username = RegisterUsernameBox.Text.Trim();
        var email = RegisterEmailBox.Text.Trim();
        var password = RegisterPasswordBox.Password;
        // Checks run in order and only the first failure is shown. For example, a 2-character name
        // reports the name rule even if the passwords also differ.
        var error = username.Length is < 3 or > 24 ? "Le pseudo doit contenir entre 3 et 24 caractères."
            : !IsEmail(email) ? "Entre une adresse e-mail valide."
            : password.Length < 8 ? "Le mot de passe doit contenir au moins 8 caractères."
            : password != RegisterConfirmBox.Password ? "Les deux mots de passe ne correspondent pas."
            : null;
        if (error is not null) { ShowMessage(error, true); return; }
        var (ok, message, verificationId) = await _session.RegisterAsync(username, email, password);
        if (!ok) { ShowMessage(Or(message, "Création du compte impossible."), true); return; }
        // The password boxes are cleared, but the password is still passed to
        // OpenVerificationAsync so that a later correct code can sign in.
        RegisterPasswordBox.Password = RegisterConfirmBox.Password = "";
        await OpenVerificationAsync(verificationId, email, password, Or(message, "Compte créé : un code de vérification t'a été envoyé."));
    });

    private async void OnVerify(object sender, RoutedEventArgs e) => await RunAsync(async () =>
    {
        var code = CodeBox.Text.Trim();
        // Rejects any code that is not 4 to 12 ASCII letters or digits, before any server call.
        if (code.Length is < 4 or > 12 || !code.All(char.IsAsciiLetterOrDigit)) { ShowMessage("Entre le code reçu par e-mail.", true); return; }
        // Without a local code id, the pending verification is fetched first. If ApplyVerification
        // returns false it has already shown the outcome, such as the login step, so nothing more
        // is done.
        if (_verificationId is null && !ApplyVerification(await _session.ManageVerificationAsync(), "")) return;
        if (_verificationId is null) { ShowMessage("Ce code ne peut plus être vérifié : renvoie un nouveau code.", true); return; }
        var (ok, message) = await _session.VerifyEmailAsync(_verificationId, code);
        if (!ok) { ShowMessage(Or(message, "Code incorrect."), true); return; }
        // The stored pending handle is dropped once the code is accepted, so a restart no longer
        // reopens verification.
        _session.ClearPendingVerification();
        var (email, password, loginFailed) = (_verificationEmail, _verificationPassword, false);
        _verificationPassword = null;
        // Automatic sign-in needs both a password typed in this window and a known address.
        // Otherwise, or if that login fails, the login step opens with the address filled in and
        // the login's message flagged as an error.
        if (password is not null && email.Length > 0)
        {
            (var loggedIn, message) = await _session.LoginAsync(email, password);
            if (loggedIn) { Complete(); return; }
            loginFailed = true;
        }
        LoginEmailBox.Text = email;
        LoginPasswordBox.Password = "";
        ShowStep(Step.Login, Or(message, "Adresse vérifiée : connecte-toi."), loginFailed);
    });

    /// <summary>
    /// The resend goes through ApplyVerification, which refreshes the cooldown and the count from
    /// the answer.
    /// </summary>
    private async void OnResend(object sender, RoutedEventArgs e) => await RunAsync(async () =>
        ApplyVerification(await _session.ManageVerificationAsync(resend: true), $"Nouveau code envoyé à {_verificationEmail}."));

    private async void OnChangeEmail(object sender, RoutedEventArgs e) => await RunAsync(async () =>
    {
        var email = NewEmailBox.Text.Trim();
        var password = ChangePasswordBox.Password;
        if (!IsEmail(email)) { ShowMessage("Entre une adresse e-mail valide.", true); return; }
        if (password.Length == 0) { ShowMessage("Entre le mot de passe du compte.", true); return; }
        if (string.Equals(email, _verificationEmail, StringComparison.OrdinalIgnoreCase)) { ShowMessage("Cette adresse est déjà celle à vérifier.", true); return; }
        var response = await _session.ManageVerificationAsync(newEmail: email, password: password);
        if (!ApplyVerification(response, $"Adresse changée : un code a été envoyé à {email}.")) return;
        // The new address is kept locally only when the server's answer did not supply one.
        if (response.Email.Length == 0) _verificationEmail = email;
        _verificationPassword = password;
        NewEmailBox.Text = ChangePasswordBox.Password = CodeBox.Text = "";
        UpdateVerifyHint();
    });

    private void OnShowRegister(object sender, RoutedEventArgs e) => ShowStep(Step.Register);

    private void OnShowLogin(object sender, RoutedEventArgs e)
    {
        if (LoginEmailBox.Text.Length == 0) LoginEmailBox.Text = _verificationEmail;
        ShowStep(Step.Login);
    }

    private void OnFieldKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Only Enter from a text or password box is handled. The two change-email fields submit
        // that form; any other field runs the current step's action.
        if (e.Key != VirtualKey.Enter || e.OriginalSource is not (TextBox or PasswordBox)) return;
        e.Handled = true;
        if (e.OriginalSource is FrameworkElement { Name: nameof(NewEmailBox) or nameof(ChangePasswordBox) }) OnChangeEmail(sender, e);
        else if (_step == Step.Login) OnLogin(sender, e);
        else if (_step == Step.Register) OnRegister(sender, e);
        else OnVerify(sender, e);
    }

    private async Task OpenVerificationAsync(string? verificationId, string email, string? password, string message = "")
    {
        // Empty and null ids both mean "unknown", which OnVerify resolves later.
        _verificationId = string.IsNullOrEmpty(verificationId) ? null : verificationId;
        _verificationEmail = email;
        _verificationPassword = password;
        _resendAt = DateTimeOffset.MinValue;
        _resendsRemaining = null;
        CodeBox.Text = "";
        ShowStep(Step.Verify, message);
        // Code id, address and resend cooldown come from the server, so they survive a restart.
        if (_session.PendingVerificationId is not null) ApplyVerification(await _session.ManageVerificationAsync(), message);
    }

    // Applies a ManageVerificationAsync answer: code id, address, resend cooldown and count, message.
    private bool ApplyVerification(PendingVerificationResponse response, string message)
    {
        if (_closed) return false;
        // A completed or missing verification clears the stored handle and returns to login,
        // flagging an error only when the verification is missing.
        if (response.Completed || response.Missing)
        {
            _session.ClearPendingVerification();
            LoginEmailBox.Text = _verificationEmail;
            ShowStep(Step.Login, Or(response.Message, response.Completed
                ? "Adresse déjà vérifiée : connecte-toi."
                : "Cette vérification a expiré : connecte-toi pour recevoir un nouveau code."), response.Missing);
            return false;
        }
        if (response.VerificationId.Length > 0) _verificationId = response.VerificationId;
        if (response.Email.Length > 0) _verificationEmail = response.Email;
        // A ServerNowUnix of zero or less means the answer carries no timing, so the previous
        // cooldown and count are kept. For example, a NextSendAt 120 s after ServerNow sets
        // _resendAt two minutes from local now, and a NextSendAt in the past gives no wait.
        if (response.ServerNowUnix > 0)
        {
            // Cooldown measured on the server's clock, counted down on the local one.
            _resendAt = DateTimeOffset.UtcNow.AddSeconds(Math.Max(0, response.NextSendAtUnix - response.ServerNowUnix));
            _resendsRemaining = response.ResendsRemaining;
        }
        UpdateVerifyHint();
        UpdateResendButton();
        ShowMessage(Or(response.Message, message), !response.Success);
        return response.Success;
    }

    private void ShowStep(Step step, string message = "", bool error = false)
    {
        _step = step;
        LoginPanel.Visibility = step == Step.Login ? Visibility.Visible : Visibility.Collapsed;
        RegisterPanel.Visibility = step == Step.Register ? Visibility.Visible : Visibility.Collapsed;
        VerifyPanel.Visibility = step == Step.Verify ? Visibility.Visible : Visibility.Collapsed;
        ShowMessage(message, error);
        // Leaving the verify step stops the per-second cooldown timer. Entering it refreshes the
        // hint and the button before the timer starts.
        if (step != Step.Verify) { _cooldownTimer.Stop(); return; }
        UpdateVerifyHint();
        UpdateResendButton();
        _cooldownTimer.Start();
    }

    private void UpdateVerifyHint() => VerifyHintText.Text = _verificationEmail.Length > 0
        ? $"Un code a été envoyé à {_verificationEmail}. Saisis-le pour activer ton compte."
        : "Saisis le code reçu par e-mail pour activer ton compte.";

    private void UpdateResendButton()
    {
        if (_closed) return;
        // Seconds are rounded up, so 0.2 s left still shows 0:01 and keeps the button disabled
        // until the deadline passes.
        var wait = (int)Math.Ceiling((_resendAt - DateTimeOffset.UtcNow).TotalSeconds);
        ResendButton.IsEnabled = wait <= 0 && _resendsRemaining != 0;
        // Label priority is: no resends left, then the remaining wait as m:ss (75 s shows 1:15),
        // then the known count with its plural, else plain text.
        ResendButton.Content = _resendsRemaining == 0 ? "Plus aucun renvoi possible"
            : wait > 0 ? $"Renvoyer le code ({TimeSpan.FromSeconds(wait):m\\:ss})"
            : _resendsRemaining is int left ? $"Renvoyer le code ({left} restant{(left > 1 ? "s" : "")})"
            : "Renvoyer le code";
    }

    private void ShowMessage(string message, bool error)
    {
        MessageText.Text = message;
        MessageText.Foreground = (Brush)Application.Current.Resources[error ? "MelralixAmberBrush" : "MelralixTextDimBrush"];
    }

    private async Task RunAsync(Func<Task> action)
    {
        // A new action is ignored while one runs or after close, so double clicks and repeated
        // Enter presses don't send duplicate requests.
        if (_busy || _closed) return;
        _busy = true;
        BusyRing.IsActive = true;
        ShowMessage("", false);
        try { await action(); }
        finally
        {
            _busy = false;
            // The reset sits in finally, so an exception in the action still frees the window for
            // the next action. The ring is left alone once the window is closed.
            if (!_closed) BusyRing.IsActive = false;
        }
    }

    private void Complete()
    {
        if (_authenticated || _closed) return;
        _authenticated = true;
        Authenticated?.Invoke(this, EventArgs.Empty);
    }

    private static bool IsEmail(string email) =>
        MailAddress.TryCreate(email, out var address) && address.Address == email && address.Host.Contains('.');

    /// <summary>
    /// A blank server message falls back to the local text.
    /// </summary>
    private static string Or(string message, string fallback) => string.IsNullOrWhiteSpace(message) ? fallback : message;
}
