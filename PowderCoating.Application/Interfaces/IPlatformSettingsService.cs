using PowderCoating.Core.Entities;

namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Reads and writes platform-wide settings by key.
/// </summary>
public interface IPlatformSettingsService
{
    Task<string?> GetAsync(string key);
    Task SetAsync(string key, string value, string? updatedBy = null);
    Task<IReadOnlyList<PlatformSetting>> GetAllAsync();
}
