namespace PowderCoating.Shared.Constants;

public static class AppConstants
{
    public const string ApplicationName = "Powder Coating Management System";
    public const string Version = "1.0.0";
    public const bool SmsEnabled = false;

    public static class Pagination
    {
        public const int DefaultPageSize = 25;
        /// <summary>
        /// Upper bound for a requested page size. DefaultPageSize of 25 lies within it.
        /// </summary>
        public const int MaxPageSize = 100;
    }

    public static class Roles
    {
        public const string SuperAdmin = "SuperAdmin";
        public const string Administrator = "Administrator";
        public const string Manager = "Manager";
        public const string Employee = "Employee";
        public const string ShopFloor = "ShopFloor";
        public const string ReadOnly = "ReadOnly";
    }

    /// <summary>
    /// These strings are separate from Roles: "Manager" appears in both sets, so a bare string
    /// match cannot tell which set a value came from.
    /// </summary>
    public static class CompanyRoles
    {
        public const string CompanyAdmin = "CompanyAdmin";
        public const string Manager = "Manager";
        public const string Worker = "Worker";
        public const string Viewer = "Viewer";
    }

    public static class SubscriptionConstants
    {
        public const int GracePeriodDays = 14;
        /// <summary>
        /// Sentinel meaning "no limit" for a subscription quota. Any quota check must test for -1
        /// before comparing, or a count of 0 would already exceed it.
        /// </summary>
        public const int UnlimitedValue = -1;
    }

    public static class Legal
    {
        /// <summary>
        /// The current Terms of Service version. Users whose AcceptedTosVersion
        /// differs from this value will be required to re-accept on next login.
        /// Update this date string whenever TosAcceptance.razor content changes materially.
        /// </summary>
        public const string CurrentTosVersion = "2026-04-09";
    }

    /// <summary>
    /// Layer 3 needs 150 jobs against Layer 2's 10, so colorway averages appear only after far more
    /// data than line-level insights.
    /// </summary>
    public static class PowderInsights
    {
        /// <summary>Minimum job count for colorway-level averages (Layer 3).</summary>
        public const int Layer3MinJobs = 150;

        /// <summary>Minimum job count for manufacturer/line-level general insights (Layer 2).</summary>
        public const int Layer2MinJobs = 10;
    }

    public static class FileUpload
    {
        /// <summary>
        /// Entries are lowercase with a leading dot. Static readonly arrays can still have their
        /// elements reassigned at runtime by any caller.
        /// </summary>
        public static readonly string[] AllowedImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".webp" };
        public static readonly string[] AllowedDocumentExtensions = { ".pdf", ".doc", ".docx", ".xls", ".xlsx" };
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes. The product is computed in int before widening to
        /// long, so raising the factors far enough to exceed int.MaxValue is a compile-time
        /// overflow error in a constant.
        /// </summary>
        public const long MaxFileSize = 10 * 1024 * 1024; // 10MB
    }

    /// <summary>
    /// Values are policy names, so each must match a policy registered under the same string.
    /// </summary>
    public static class RateLimitPolicies
    {
        /// <summary>Auth endpoints: login, Google OAuth, QR auth init/poll</summary>
        public const string Auth = "rl_auth";
        /// <summary>Registration and company-create endpoint</summary>
        public const string Registration = "rl_registration";
        /// <summary>Unauthenticated public-facing endpoints (tracking, customer portal)</summary>
        public const string Public = "rl_public";
        /// <summary>Stripe inbound webhook</summary>
        public const string Webhook = "rl_webhook";
        /// <summary>AI-powered endpoints (OCR receipt scanning, etc.)</summary>
        public const string Ai = "rl_ai";
        /// <summary>Authenticated API endpoints (phone, kiosk, connect)</summary>
        public const string Authenticated = "rl_authenticated";
    }

    /// <summary>
    /// Authorization policy names. A policy must be registered under each exact string for it to
    /// resolve.
    /// </summary>
    public static class Policies
    {
        public const string SuperAdminOnly = "SuperAdminOnly";
        public const string CompanyAdminOnly = "CompanyAdminOnly";
        public const string CanManageUsers = "CanManageUsers";
        public const string CanViewData = "CanViewData";
        public const string CanManageJobs = "CanManageJobs";
        public const string CanManageInventory = "CanManageInventory";
        public const string CanManageCustomers = "CanManageCustomers";
        public const string CanCreateQuotes = "CanCreateQuotes";
        public const string CanManageCalendar = "CanManageCalendar";
        public const string CanViewCalendar = "CanViewCalendar";
        public const string CanManageProducts = "CanManageProducts";
        public const string CanViewProducts = "CanViewProducts";
        public const string CanManageEquipment = "CanManageEquipment";
        public const string CanManageVendors = "CanManageVendors";
        public const string CanManagePurchaseOrders = "CanManagePurchaseOrders";
        public const string CanManageMaintenance = "CanManageMaintenance";
        public const string CanManageInvoices = "CanManageInvoices";
        public const string CanViewReports = "CanViewReports";
    }
}
