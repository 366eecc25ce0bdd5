using Microsoft.AspNetCore.Identity;

namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// Identity user of a shop, tied to one company, with its profile and the permission flags that
    /// become "Permission" claims.
    /// </summary>
    public class ApplicationUser : IdentityUser
    {
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        /// <summary>
        /// Computed from FirstName and LastName; not stored.
        /// </summary>
        public string FullName => $"{FirstName} {LastName}";
        public string? EmployeeNumber { get; set; }
        public DateTime? HireDate { get; set; }
        public bool IsActive { get; set; } = true;
        public string? Department { get; set; }
        public string? Position { get; set; }

        public int CompanyId { get; set; }
        /// <summary>
        /// Company-level role such as "CompanyAdmin"; null for super admins.
        /// </summary>
        public string? CompanyRole { get; set; }

        // Preferences
        public string? Theme { get; set; }
        public string? SidebarColor { get; set; }
        public string? ProfilePictureFilePath { get; set; }
        public DateTime? UpdatedAt { get; set; }

        // Permissions
        public bool CanManageJobs { get; set; }
        public bool CanManageInventory { get; set; }
        public bool CanManageCustomers { get; set; }
        public bool CanCreateQuotes { get; set; }
        public bool CanApproveQuotes { get; set; }
        public bool CanManageCalendar { get; set; }
        public bool CanViewCalendar { get; set; }
        public bool CanManageProducts { get; set; }
        public bool CanViewProducts { get; set; }
        public bool CanManageEquipment { get; set; }
        public bool CanManageVendors { get; set; }
        public bool CanManageMaintenance { get; set; }
        public bool CanManageInvoices { get; set; }
        public bool CanViewReports { get; set; }

        // Navigation properties
        public virtual Company Company { get; set; } = null!;
        public virtual ICollection<Quote> PreparedQuotes { get; set; } = new List<Quote>();
        public virtual ICollection<MaintenanceRecord> PerformedMaintenances { get; set; } = new List<MaintenanceRecord>();
    }
}
