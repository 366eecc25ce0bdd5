/*
 * State of a Stripe Connect account link, from not connected to disabled.
 */
namespace PowderCoating.Core.Enums
{
    public enum StripeConnectStatus
    {
        NotConnected = 0,
        Pending = 1,
        Active = 2,
        Disabled = 3
    }
}
