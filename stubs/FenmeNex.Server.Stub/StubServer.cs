using System.Net;
using System.Text.RegularExpressions;
using FenmeNex.Server.Stub.Race;
using FenmeNex.Server.Stub.Services;
using FenmeNex.Server.Stub.State;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace FenmeNex.Server.Stub;

/// <summary>Settings of the stand-in: command line --admin-email, --port, --seed, --race-speed, --cert-dir,
/// --client-version, --paddock-capacity, or environment variables FENMENEX_STUB_AdminEmail and so on.</summary>
public sealed class StubOptions
{
    /// <summary>The account with this e-mail is the administrator.</summary>
    public string AdminEmail { get; set; } = "";
    /// <summary>Loopback port (localhost, IPv4 and IPv6); 0 takes a free one on 127.0.0.1.</summary>
    public int Port { get; set; } = 7443;
    public int Seed { get; set; } = 2026;
    /// <summary>Race seconds per wall-clock second.</summary>
    public double RaceSpeed { get; set; } = 1;
    /// <summary>Where the certificate's PEM files are kept; default: local app data, FenmeNex/stub-certs.</summary>
    public string? CertificateDirectory { get; set; }
    /// <summary>Latest client release, announced by GetStatus and WatchClientReleases.</summary>
    public string ClientVersion { get; set; } = "1.0.0";
    public int PaddockCapacity { get; set; } = 500;
    /// <summary>The creator page "DEVENIR VIP" opens (the client opens only https pages on www.patreon.com).</summary>
    public string PatreonCreatorUrl { get; set; } = "https://www.patreon.com/";
    public TimeProvider Time { get; set; } = TimeProvider.System;
    /// <summary>Where verification codes are "mailed"; default: the console.</summary>
    public TextWriter? Mail { get; set; }

    public static StubOptions Parse(string[] args)
    {
        var switches = new[] { "AdminEmail", "Port", "Seed", "RaceSpeed", "CertificateDirectory", "ClientVersion", "PaddockCapacity", "PatreonCreatorUrl" }
            .ToDictionary(key => "--" + (key == "CertificateDirectory" ? "cert-dir" : Regex.Replace(key, "(?<=.)([A-Z])", "-$1").ToLowerInvariant()));
        var options = new StubOptions();
        new ConfigurationBuilder().AddEnvironmentVariables("FENMENEX_STUB_").AddCommandLine(args, switches).Build().Bind(options);
        return options;
    }
}

/// <summary>Builds the stand-in as a web application that tests can host in-process.</summary>
public static class StubServer
{
    public static WebApplication Build(string[] args) => Build(StubOptions.Parse(args));

    public static WebApplication Build(StubOptions options)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning).AddFilter("Grpc", LogLevel.Warning);
        var tls = StubCertificate.LoadOrCreate(options.CertificateDirectory);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            void Https(ListenOptions listen)
            {
                listen.Protocols = HttpProtocols.Http1AndHttp2;
                listen.UseHttps(tls.Certificate);
            }
            if (options.Port == 0) kestrel.Listen(IPAddress.Loopback, 0, Https);
            else kestrel.ListenLocalhost(options.Port, Https);
        });
        var race = new RaceClock(SeasonData.Load(), options.Seed, options.RaceSpeed, options.Time);
        builder.Services.AddSingleton(options);
        builder.Services.AddSingleton(tls);
        builder.Services.AddSingleton(race);
        builder.Services.AddSingleton(new StubStore(options, race));
        builder.Services.AddSingleton<RaceStreams>();
        builder.Services.AddGrpc(grpc => grpc.Interceptors.Add<AuthInterceptor>());

        var app = builder.Build();
        app.MapGrpcService<AuthGrpcService>();
        app.MapGrpcService<SystemGrpcService>();
        app.MapGrpcService<SessionGrpcService>();
        app.MapGrpcService<TimingGrpcService>();
        app.MapGrpcService<ChampionshipGrpcService>();
        app.MapGrpcService<ProfileGrpcService>();
        app.MapGrpcService<ExperienceGrpcService>();
        app.MapGrpcService<SupportGrpcService>();
        app.MapGrpcService<AdministrationGrpcService>();
        app.MapGrpcService<PaddockGrpcService>();
        app.MapGet("/support/patreon/link", () => Results.Content(PatreonPage, "text/html; charset=utf-8"));
        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine(
            $"Serveur FenmeNex de démonstration à l’écoute sur {string.Join(", ", app.Urls)}\n" +
            $"Certificat : {tls.CertificatePath} (clé : {tls.KeyPath})\n" +
            $"Empreinte de clé publique (MelralixServerPublicKeyPin) : {tls.PublicKeyPin}\n" +
            $"Administrateur : {(options.AdminEmail.Length > 0 ? options.AdminEmail : "aucun (--admin-email)")}\n" +
            "Les codes de vérification s’affichent ici."));
        return app;
    }

    public static StubStore GetStubStore(this WebApplication app) => app.Services.GetRequiredService<StubStore>();

    public static StubTls GetStubCertificate(this WebApplication app) => app.Services.GetRequiredService<StubTls>();

    /// <summary>The https address the started application listens on (with the port actually taken).</summary>
    public static Uri GetStubAddress(this WebApplication app) =>
        new(app.Urls.First().Replace("[::1]", "localhost").Replace("0.0.0.0", "127.0.0.1"));

    private const string PatreonPage = """
        <!doctype html>
        <html lang="fr"><head><meta charset="utf-8"><title>Liaison Patreon indisponible</title>
        <style>body{font-family:system-ui,sans-serif;background:#15161a;color:#eee;max-width:36em;margin:4em auto;line-height:1.5}</style>
        </head><body>
        <h1>Liaison Patreon indisponible</h1>
        <p>Ce serveur FenmeNex est un serveur de démonstration. Patreon est un service de paiement auquel il n’est pas relié :
        aucun paiement n’est possible ici et ton compte reste non lié.</p>
        <p>Tu peux fermer cette page et revenir dans Melralix.</p>
        </body></html>
        """;
}
