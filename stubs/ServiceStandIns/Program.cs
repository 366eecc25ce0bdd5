// Stands in for the remote APIs the back end calls (SendGrid, Stripe API and Connect, Twilio, Anthropic):
// the command-line start. Default address http://127.0.0.1:5080, or the one given with --urls.
namespace ServiceStandIns;

internal static class Program
{
    private static void Main(string[] args) => StandInServer.Build(args).Run();
}
