// Stand-in of the FenmeNex server. The real server is not in this repository and can't be had: this program
// replaces it, in memory, for the client, the tests and a person trying the client. It serves every gRPC call
// the client makes, over HTTPS on loopback with a certificate it makes itself, and applies the rules the client
// expects (accounts, token rotation, verification codes printed on this console in place of e-mails, cooldowns,
// roles, paddock sessions, chat moderation, predictions, experience) on a race it simulates from a seed.
// Nothing is kept across restarts except the certificate.

namespace FenmeNex.Server.Stub;

public static class Program
{
    public static void Main(string[] args) => StubServer.Build(args).Run();
}
