/*
 * Reads and writes key/value platform settings through the injected EF Core context. Lookups run
 * untracked and return null for an unknown key, SetAsync inserts or updates one row by key and
 * saves at once, and GetAllAsync lists every setting.
 */
using Microsoft.EntityFrameworkCore;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Services
{
    /// <summary>Access to the platform settings store.</summary>
    public class PlatformSettingsService : IPlatformSettingsService
    {
        private readonly ApplicationDbContext _db;

        public PlatformSettingsService(ApplicationDbContext db) { _db = db; }

        public async Task<string?> GetAsync(string key)
        {
            var setting = await _db.PlatformSettings.AsNoTracking().FirstOrDefaultAsync(s => s.Key == key);
            return setting?.Value;
        }

        public async Task SetAsync(string key, string value, string? updatedBy = null)
        {
            // Tracked query, so edits to an existing row are picked up by SaveChangesAsync.
            var setting = await _db.PlatformSettings.FirstOrDefaultAsync(s => s.Key == key);
            if (setting == null)
            {
                setting = new PlatformSetting { Key = key };
                _db.PlatformSettings.Add(setting);
            }
            setting.Value = value;
            setting.UpdatedAt = DateTime.UtcNow;
            // Overwrites any previous UpdatedBy, including with null when the caller passes none.
            setting.UpdatedBy = updatedBy;
            await _db.SaveChangesAsync();
        }

        /// <summary>
        /// Sorted by GroupName, then by Key within each group.
        /// </summary>
        public async Task<IReadOnlyList<PlatformSetting>> GetAllAsync() =>
            await _db.PlatformSettings.AsNoTracking().OrderBy(s => s.GroupName).ThenBy(s => s.Key).ToListAsync();
    }
}
