/*
 * Why a gift certificate was issued: sold or given away.
 */
namespace PowderCoating.Core.Enums;

public enum GiftCertificateIssuedReason
{
    Sold = 0,
    Prize = 1,
    Promotional = 2,
    Goodwill = 3,
    Other = 4
}
