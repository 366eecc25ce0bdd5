/*
 * Gift certificate states by redemption, plus expired and voided.
 */
namespace PowderCoating.Core.Enums;

public enum GiftCertificateStatus
{
    Active = 0,
    PartiallyRedeemed = 1,
    FullyRedeemed = 2,
    Expired = 3,
    Voided = 4
}
