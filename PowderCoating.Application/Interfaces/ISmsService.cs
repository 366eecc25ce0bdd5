namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Sends one text message; failures come back as (false, reason).
/// </summary>
public interface ISmsService
{
    Task<(bool Success, string? Error)> SendSmsAsync(string toPhone, string message);
}
