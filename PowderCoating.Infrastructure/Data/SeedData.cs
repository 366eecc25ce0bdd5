/*
 * Fills a database with a starter data set: a demo tenant company, Identity roles and accounts,
 * inventory, operating costs, notification templates, subscription plans, a chart of accounts and
 * release notes. InitializeAsync is the only entry point. It resolves the DbContext and
 * configuration from the given provider, finds or creates the demo company first, and hands that
 * company to each company-scoped step. Each step checks for existing rows and returns early, and
 * only the subscription photo-limit upgrade changes rows that already exist. Every step saves its
 * own work, so an exception partway leaves the earlier steps committed.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;

namespace PowderCoating.Infrastructure.Data;

/// <summary>
/// Static, with no instance state; LastSeedRun is the only shared value. Every context-based step
/// receives the same ApplicationDbContext instance, so entities saved by one step are still tracked
/// while the next one runs.
/// </summary>
public static class SeedData
{
    /// <summary>
    /// Lives only in process memory. It is null until the first InitializeAsync call in this
    /// process and is lost on restart. The private setter means only this class writes it, and the
    /// value is in UTC.
    /// </summary>
    public static DateTime? LastSeedRun { get; private set; }

    /// <summary>
    /// The provider must be able to resolve ApplicationDbContext and IConfiguration, because
    /// GetRequiredService throws when a service is missing. The Identity managers come in as
    /// parameters and are used only by the role and user steps.
    /// </summary>
    public static async Task InitializeAsync(IServiceProvider serviceProvider, UserManager<ApplicationUser> userManager, RoleManager<IdentityRole> roleManager)
    {
        // Stamped before the first awaited step, so it records when seeding started. An exception
        // from any later step still leaves this value updated.
        LastSeedRun = DateTime.UtcNow;

        // Resolved from the caller's provider, so its lifetime belongs to the caller's scope. This
        // one instance is passed to every context-based step below.
        var context = serviceProvider.GetRequiredService<ApplicationDbContext>();

        // Must run first. Every later company-scoped step reads defaultCompany.Id, and the user
        // step writes that Id into each account's CompanyId.
        var defaultCompany = await SeedDefaultCompanyAsync(context);

        // Roles must exist before users are created, because AddToRoleAsync in the next step looks
        // the role up by name.
        await SeedRolesAsync(roleManager);
        // Configuration is resolved here only so the user step can read its password settings.
        await SeedAdminUsersAsync(userManager, defaultCompany, serviceProvider.GetRequiredService<IConfiguration>());
        // This step and the next two test only for rows belonging to the demo company. Rows of
        // other companies never stop them from seeding.
        await SeedInventoryItemsAsync(context, defaultCompany);
        await SeedOperatingCostsAsync(context, defaultCompany);
        await SeedNotificationTemplatesAsync(context, defaultCompany);
        // Not company-scoped. Plan configs are checked and inserted across the whole table, and
        // this call also rewrites stale photo limits on existing rows on every run.
        await SeedSubscriptionPlanConfigsAsync(context);
        // The public chart-of-accounts method, called here with the demo company. It skips when
        // that company already has any account not marked deleted.
        await SeedChartOfAccountsAsync(context, defaultCompany);
        // Depends on nothing created above, so its position at the end only means a failure here
        // cannot block the earlier steps.
        await SeedReleaseNotesAsync(context);
    }

    /// <summary>
    /// Inserts a fixed set of release notes in one save, but only when no release note is found.
    /// Existing notes are never compared with the list, so editing or adding an entry below changes
    /// nothing in a database that already has any note.
    /// </summary>
    private static async Task SeedReleaseNotesAsync(ApplicationDbContext context)
    {
        // There is no IgnoreQueryFilters here, so this check sees release notes through whatever
        // global query filter is configured for the entity.
        if (await context.ReleaseNotes.AnyAsync()) return;

        // Fourteen entries, every one published. List order is insertion order, and ReleasedAt
        // does not rise or fall steadily along the list, so showing notes by date requires sorting
        // them.
        var notes = new List<ReleaseNote>
        {
            new()
            {
                // Version is repeated: several notes share one version string, so Version alone
                // does not pick out a note. The Title differs for every entry in this list.
                Version = "1.4.0",
                Title = "Deposits, Merchandise & Custom Powder Ordering",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 29, 0, 0, 0, DateTimeKind.Utc),
                Body = """
                    ## Deposits
                    You can now record deposits against any customer, job, or quote directly from the job or quote detail page. Deposits are automatically applied to the invoice when it is created, reducing the amount due with no manual math required. Each deposit generates a printable PDF receipt.

                    ## Merchandise / Sales Items
                    A new **Sales Item** type has been added to the quoting and job wizard. Use it to add off-the-shelf products — touch-up paint, hardware, accessories — directly to a quote or job at a fixed price. Sales items are not run through the coating pricing engine.

                    ## Custom Powder Order Pricing
                    When a coat requires powder that must be purchased specifically for the job, the quote now charges for the **full quantity ordered**, not just the estimated usage. If you need 1.5 lbs but the smallest bag is 3 lbs, the customer is charged for all 3 lbs — accurately reflecting your actual material cost for that job.

                    ## Gift Certificate Redemption on Invoices
                    Gift certificates can now be applied directly as a line item when creating an invoice.
                    """
            },
            new()
            {
                Version = "1.4.0",
                Title = "Tax Exempt Customers on Quotes and Invoices",
                Tag = "Fix",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 29, 0, 0, 0, DateTimeKind.Utc),
                Body = "Quotes and invoices created for tax exempt customers now correctly default the tax rate to 0%. Previously, the company tax rate was applied even when the customer was marked tax exempt. Tax exempt customers are now marked with a ★ in the customer dropdown so they are easy to identify at a glance."
            },
            new()
            {
                Version = "1.3.0",
                Title = "Invoicing & Payment Tracking",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 20, 0, 0, 0, DateTimeKind.Utc),
                Body = """
                    ## Full Invoicing Module
                    Invoices can now be created directly from a completed job with a single click. All line items, pricing, and customer information carry over automatically.

                    **Key capabilities:**
                    - Create, send, and download invoices as PDF
                    - Record multiple partial payments against a single invoice (cash, check, card, ACH, and more)
                    - Void invoices when needed — customer balances update automatically
                    - Invoice numbering follows the `INV-YYMM-####` format for easy filing
                    - Each job can have exactly one invoice, enforced by the system to prevent duplicates

                    ## Customer Running Balance
                    Customer account balances are now maintained automatically as invoices are created and payments recorded. You can see the current balance on the customer detail page at any time.

                    ## Financial Reports
                    A new **Financial** tab in Reports includes:
                    - Monthly invoiced vs. collected comparison chart
                    - Accounts receivable aging (current, 30, 60, 90+ days)
                    - Top outstanding customer balances
                    - Recent payment history
                    """
            },
            new()
            {
                Version = "1.3.0",
                Title = "Online Payment Acceptance",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 20, 0, 0, 0, DateTimeKind.Utc),
                Body = "Customers can now pay invoices online via credit or debit card through Stripe. When you send an invoice email, the customer receives a secure payment link. Payments are recorded automatically once completed — no manual entry required."
            },
            new()
            {
                Version = "1.3.0",
                Title = "Refunds & Credit Memos",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 18, 0, 0, 0, DateTimeKind.Utc),
                Body = "You can now issue refunds and credit memos against paid invoices. Credits are tracked on the customer account and can be applied to future invoices."
            },
            new()
            {
                Version = "1.2.0",
                Title = "AI Photo Quoting",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 17, 0, 0, 0, DateTimeKind.Utc),
                Body = """
                    ## Quote Items from Photos
                    The quote wizard now includes an **AI Photo Quote** item type. Upload one or more photos of the part, and the AI will estimate the surface area, coating complexity, and suggested price — in seconds.

                    **How it works:**
                    1. Add a new item to your quote and choose **AI Photo Quote**
                    2. Upload photos of the part (drag and drop or click to browse)
                    3. The AI analyzes the images and returns an estimate with a confidence rating
                    4. Ask follow-up questions if needed — the AI supports back-and-forth conversation
                    5. Review and adjust the estimate, then accept it into your quote

                    Estimates include surface area (sq ft), complexity rating, estimated coating time, and a suggested unit price. You can override any value before accepting.

                    ## Per-Company AI Learning
                    The AI learns from your shop's pricing over time. As you accept and adjust estimates, the system builds a profile of your pricing style and feeds it back into future estimates so they get closer to your actual numbers.
                    """
            },
            new()
            {
                Version = "1.2.0",
                Title = "Job Templates",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 19, 0, 0, 0, DateTimeKind.Utc),
                Body = "Do you coat the same parts repeatedly for the same customers? Save any job as a template and use it as a starting point for new jobs. All line items, coatings, and prep services are copied over — just update the customer and due date."
            },
            new()
            {
                Version = "1.2.0",
                Title = "Gift Certificates",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 19, 0, 0, 0, DateTimeKind.Utc),
                Body = "You can now issue gift certificates to customers. Each certificate has a unique code, a dollar value, and an optional expiration date. Balances are tracked as certificates are redeemed and can be applied to invoices."
            },
            new()
            {
                Version = "1.2.0",
                Title = "Job Time Entries & Rework Tracking",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 18, 0, 0, 0, DateTimeKind.Utc),
                Body = """
                    ## Time Tracking
                    Workers can now log actual time against a job at each stage. Time entries give you visibility into real labor costs vs. the estimated hours on the quote — and help identify where jobs consistently run over.

                    ## Rework Tracking
                    Jobs can be flagged as rework and linked to the original job. Rework cost is tracked separately so you can see the true cost of quality issues over time.
                    """
            },
            new()
            {
                Version = "1.1.0",
                Title = "Oven Scheduler",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 16, 0, 0, 0, DateTimeKind.Utc),
                Body = "The **Oven Scheduler** gives you a visual board to plan and manage oven batches. Drag pending job items into a batch, see capacity utilization, and track which batches are in progress vs. complete.\n\nNamed ovens defined in your operating costs (with capacity in sq ft and cycle time) are used to calculate how much of each oven's capacity a batch will use. The scheduler can also suggest optimal batches automatically based on pending work."
            },
            new()
            {
                Version = "1.1.0",
                Title = "Multi-Coat Quoting",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 16, 0, 0, 0, DateTimeKind.Utc),
                Body = "Quote items now support multiple coating layers. Add a primer, a base coat, and a clear coat as separate line items — each with its own powder selection, coverage rate, and transfer efficiency. The pricing engine calculates material cost for each layer independently and adds an additional coat labor charge for layers 2 and up (configurable in operating costs).\n\nPowder-needed estimates display live in the wizard as you fill in surface area and coating details, so you know exactly how much to order before you confirm the quote."
            },
            new()
            {
                Version = "1.1.0",
                Title = "Customer Quote Approval Portal",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 16, 0, 0, 0, DateTimeKind.Utc),
                Body = "Send customers a secure link to review and approve their quote — no login required on their end. Customers see a clean summary of the work, pricing, and terms, and can approve or decline with a single click. You receive a notification as soon as they respond, and approved quotes can be converted to jobs immediately."
            },
            new()
            {
                Version = "1.1.0",
                Title = "Pricing Tiers & Customer Discounts",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 16, 0, 0, 0, DateTimeKind.Utc),
                Body = "Create named pricing tiers (e.g., Wholesale, Preferred, VIP) with a discount percentage, then assign a tier to any commercial customer. The discount is applied automatically every time a quote is built for that customer — no need to remember to add it manually."
            },
            new()
            {
                Version = "1.0.0",
                Title = "Initial Release",
                Tag = "Feature",
                IsPublished = true,
                ReleasedAt = new DateTime(2026, 3, 16, 0, 0, 0, DateTimeKind.Utc),
                Body = """
                    Welcome to **Powder Coating Lanlerix** — a purpose-built shop management system for powder coating businesses.

                    ## What's included in v1.0

                    **Customers**
                    Manage commercial and non-commercial customers, set credit limits, track tax exempt status, and view the full history of their jobs and quotes in one place.

                    **Jobs**
                    Track every job from the moment it comes in the door through 16 workflow stages: Pending → Quoted → Approved → Prep → Sandblasting → Masking → Cleaning → Oven → Coating → Curing → Quality Check → Completed → Ready for Pickup → Delivered. Jobs can be assigned to shop workers and flagged with priority levels (Normal, High, Urgent, Rush).

                    **Quoting Engine**
                    Build detailed quotes with calculated pricing based on your actual operating costs — labor rates, powder cost per lb, coverage rates, transfer efficiency, oven time, booth time, shop supplies, and your markup. Supports catalog items, custom work items, labor-only items, and prospect quotes (no customer account required).

                    **Inventory**
                    Track your powders, primers, and supplies with reorder point alerts. Every stock movement — purchases, usage, adjustments — is recorded as a transaction for a full audit trail.

                    **Vendors & Purchase Orders**
                    Manage the suppliers you buy from, create purchase orders, track receipt, and convert received POs to vendor bills in accounts payable.

                    **Equipment & Maintenance**
                    Record your oven, sandblaster, coating booth, and other equipment. Log maintenance records, schedule upcoming service, and track equipment status so nothing catches you off guard.

                    **Shop Workers**
                    Add floor staff, assign roles (Coater, Sandblaster, Masker, Oven Operator, etc.), and assign workers to jobs and maintenance tasks.

                    **Reports**
                    Financial summaries, job throughput, AR aging, powder usage, inventory levels, and more — with PDF export for the reports you need to share.

                    **Setup Wizard**
                    New accounts walk through an 18-step setup wizard to configure company information, operating costs, equipment, pricing, and team members. Every step can be revisited later from Company Settings.
                    """
            }
        };

        // AddRange only marks the notes as Added. The save below inserts all fourteen in one
        // SaveChanges call, which EF Core runs as one transaction on relational providers, so a
        // failed save leaves no partial set.
        context.ReleaseNotes.AddRange(notes);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Finds the tenant by the fixed code DEMO or creates it, and returns the entity either way. An
    /// existing company is returned unchanged, so edits to the values below only take effect on an
    /// empty database.
    /// </summary>
    private static async Task<Company> SeedDefaultCompanyAsync(ApplicationDbContext context)
    {
        // IgnoreQueryFilters lets the lookup see the row even when a global filter would hide it.
        // Without it, a hidden demo company would look absent and a second one would be inserted.
        // If several rows carry the code, the first one returned is used.
        var defaultCompany = await context.Companies
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(c => c.CompanyCode == "DEMO");

        if (defaultCompany == null)
        {
            // CompanyId starts at 0 because the row's own generated Id is not known until the
            // insert. The two saves below fill it in. SubscriptionPlan is assigned the enum cast
            // to int, the same int form the plan config rows use for Plan, and here it is
            // Enterprise.
            defaultCompany = new Company
            {
                CompanyName = "Demo Company",
                CompanyCode = "DEMO",
                PrimaryContactName = "Admin User",
                PrimaryContactEmail = "demo@shop.example",
                Phone = "(555) 123-4567",
                Address = "123 Demo Street",
                City = "Demo City",
                State = "CA",
                ZipCode = "90210",
                IsActive = true,
                SubscriptionStartDate = DateTime.UtcNow,
                SubscriptionPlan = (int)SubscriptionPlan.Enterprise,
                TimeZone = "America/New_York",
                CreatedAt = DateTime.UtcNow,
                CompanyId = 0
            };

            await context.Companies.AddAsync(defaultCompany);
            // The first save inserts the row so the database assigns Id, which EF Core then writes
            // back onto the tracked entity.
            await context.SaveChangesAsync(); // Save to get ID

            // Points the company's CompanyId at its own Id, so the company row carries the same
            // tenant key that the rows seeded for it will use. For example, if the insert was
            // given Id 1, the row ends with Id 1 and CompanyId 1. The entity is already tracked,
            // so the next save sends only this update.
            defaultCompany.CompanyId = defaultCompany.Id;
            await context.SaveChangesAsync(); // Update CompanyId
        }

        // Whether found or created, the caller gets a tracked entity with Id set. Every later step
        // relies on that Id.
        return defaultCompany;
    }

    /// <summary>
    /// Creates each of the six Identity roles that does not exist yet and leaves existing roles as
    /// they are. These names are the same strings later passed to AddToRoleAsync, so renaming one
    /// here without changing those calls breaks the assignment.
    /// </summary>
    private static async Task SeedRolesAsync(RoleManager<IdentityRole> roleManager)
    {
        // The user step assigns only SuperAdmin, Administrator and Manager. The other three roles
        // are created but given to no seed account.
        var roles = new[] { "SuperAdmin", "Administrator", "Manager", "Employee", "ShopFloor", "ReadOnly" };
        
        foreach (var role in roles)
        {
            // Checking each name first keeps reruns from creating duplicates. The IdentityResult
            // from CreateAsync is not inspected, so a role that fails to be created is simply
            // absent when a user is later added to it.
            if (!await roleManager.RoleExistsAsync(role))
            {
                await roleManager.CreateAsync(new IdentityRole(role));
            }
        }
    }

    /// <summary>
    /// Creates the seed accounts, each only if no user with that email exists. An existing account
    /// is never updated, so changes to the fields below only affect fresh databases. The passwords
    /// come from the settings SeedData:SuperAdminPassword, SeedData:CompanyAdminPassword and
    /// SeedData:ManagerPassword; Identity refuses an empty one, so an account whose password is not
    /// set is not created.
    /// </summary>
    private static async Task SeedAdminUsersAsync(UserManager<ApplicationUser> userManager, Company defaultCompany, IConfiguration configuration)
    {       
        // Read once and used for both platform-level accounts below, so the two get the same
        // password. A missing setting becomes an empty string rather than null, and that string is
        // what CreateAsync receives.
        var superAdminPassword = configuration["SeedData:SuperAdminPassword"] ?? string.Empty;
        // SuperAdmin - Portal-level admin
        var superAdmin = await userManager.FindByEmailAsync("superadmin@shop.example");
        // The email lookup is the only existence test. An account already stored under this email
        // is left untouched, whatever its roles or fields hold now.
        if (superAdmin == null)
        {
            // CompanyRole is null for both platform-level accounts, but CompanyId still points at
            // the demo company, so every seed account carries a company id. UserName equals Email
            // for each account, and every flag in the permission block is true. HireDate is the
            // time of seeding.
            superAdmin = new ApplicationUser
            {
                UserName = "superadmin@shop.example",
                Email = "superadmin@shop.example",
                FirstName = "Super",
                LastName = "Admin",
                EmployeeNumber = "SA-001",
                EmailConfirmed = true,
                HireDate = DateTime.UtcNow,
                IsActive = true,
                Department = "Platform",
                Position = "Super Administrator",
                CompanyId = defaultCompany.Id,
                CompanyRole = null, // NULL for SuperAdmin
                // Full permissions
                CanManageJobs = true,
                CanManageInventory = true,
                CanManageCustomers = true,
                CanCreateQuotes = true,
                CanApproveQuotes = true,
                CanManageCalendar = true,
                CanManageProducts = true,
                CanManageEquipment = true,
                CanManageVendors = true,
                CanManageMaintenance = true
            };

            // Only a successful creation leads to a role assignment. When CreateAsync fails, the
            // user is not stored, so the next run finds no account under this email and tries
            // again.
            if ((await userManager.CreateAsync(superAdmin, superAdminPassword)).Succeeded)
            {
                // AddToRoleAsync's result is not checked. Once the email exists, later runs skip
                // this whole block, so a user created without its role never receives it from
                // seeding.
                await userManager.AddToRoleAsync(superAdmin, "SuperAdmin");
            }
        }

        // Second SuperAdmin - Platform Administrator
        var superAdmin2 = await userManager.FindByEmailAsync("amorgan@shop.example");
        // A second platform-level account, built the same way as the first with its own email,
        // name and employee number.
        if (superAdmin2 == null)
        {
            superAdmin2 = new ApplicationUser
            {
                UserName = "amorgan@shop.example",
                Email = "amorgan@shop.example",
                FirstName = "Alex",
                LastName = "Morgan",
                EmployeeNumber = "SA-002",
                EmailConfirmed = true,
                HireDate = DateTime.UtcNow,
                IsActive = true,
                Department = "Platform",
                Position = "Platform Administrator",
                CompanyId = defaultCompany.Id,
                CompanyRole = null, // NULL for SuperAdmin
                // Full permissions
                CanManageJobs = true,
                CanManageInventory = true,
                CanManageCustomers = true,
                CanCreateQuotes = true,
                CanApproveQuotes = true,
                CanManageCalendar = true,
                CanManageProducts = true,
                CanManageEquipment = true,
                CanManageVendors = true,
                CanManageMaintenance = true
            };

            // Uses superAdminPassword, the same value read once above for the first account.
            if ((await userManager.CreateAsync(superAdmin2, superAdminPassword)).Succeeded)
            {
                await userManager.AddToRoleAsync(superAdmin2, "SuperAdmin");
            }
        }

        // Company Admin - Full management capabilities
        var companyAdmin = await userManager.FindByEmailAsync("demo@shop.example");
        // This account's email is the same value as the demo company's PrimaryContactEmail.
        if (companyAdmin == null)
        {
            // Two separate values describe this account: the CompanyRole string is CompanyAdmin,
            // while the Identity role added below is Administrator. Code that checks one does not
            // see the other.
            companyAdmin = new ApplicationUser
            {
                UserName = "demo@shop.example",
                Email = "demo@shop.example",
                FirstName = "Company",
                LastName = "Admin",
                EmployeeNumber = "CA-001",
                EmailConfirmed = true,
                HireDate = DateTime.UtcNow,
                IsActive = true,
                Department = "Management",
                Position = "Company Administrator",
                CompanyId = defaultCompany.Id,
                CompanyRole = "CompanyAdmin",
                // Company Admins get full permissions
                CanManageJobs = true,
                CanManageInventory = true,
                CanManageCustomers = true,
                CanCreateQuotes = true,
                CanApproveQuotes = true,
                CanManageCalendar = true,
                CanManageProducts = true,
                CanManageEquipment = true,
                CanManageVendors = true,
                CanManageMaintenance = true
            };

            // The password is read inline from configuration. As with the other accounts, a
            // missing setting becomes an empty string.
            if ((await userManager.CreateAsync(companyAdmin, configuration["SeedData:CompanyAdminPassword"] ?? string.Empty)).Succeeded)
            {
                await userManager.AddToRoleAsync(companyAdmin, "Administrator");
            }
        }

        // Manager - No quote approval authority
        var manager = await userManager.FindByEmailAsync("manager@demo.com");
        // Sets only five permission flags, and CanApproveQuotes is explicitly false. Its
        // CompanyRole string and its Identity role are both Manager.
        if (manager == null)
        {
            // The flags set true on the other accounts for calendar, products, equipment, vendors
            // and maintenance are not assigned here. They keep whatever value ApplicationUser
            // gives them when it is constructed.
            manager = new ApplicationUser
            {
                UserName = "manager@demo.com",
                Email = "manager@demo.com",
                FirstName = "Demo",
                LastName = "Manager",
                EmployeeNumber = "MGR-001",
                EmailConfirmed = true,
                HireDate = DateTime.UtcNow,
                IsActive = true,
                Department = "Operations",
                Position = "Operations Manager",
                CompanyId = defaultCompany.Id,
                CompanyRole = "Manager",
                // Manager has operational permissions but NO quote approval
                CanManageJobs = true,
                CanManageInventory = true,
                CanManageCustomers = true,
                CanCreateQuotes = true,
                CanApproveQuotes = false // Cannot approve quotes
            };

            if ((await userManager.CreateAsync(manager, configuration["SeedData:ManagerPassword"] ?? string.Empty)).Succeeded)
            {
                // The role name must match the Manager entry created in SeedRolesAsync, or the
                // assignment has no role to attach to.
                await userManager.AddToRoleAsync(manager, "Manager");
            }
        }
    }

    /// <summary>
    /// Adds ten starter items for the company in one save: eight powders, then a cleaner and a
    /// masking tape. It does nothing if the company has any inventory item at all, so a partly
    /// seeded or user-edited set is never topped up.
    /// </summary>
    private static async Task SeedInventoryItemsAsync(ApplicationDbContext context, Company defaultCompany)
    {
        // Check if inventory items already exist
        if (await context.InventoryItems.IgnoreQueryFilters().AnyAsync(i => i.CompanyId == defaultCompany.Id))
        {
            // The check above ignores query filters, so rows a global filter would hide still
            // count as existing and still stop the seeding.
            return; // Data already seeded
        }

        // Every item starts with QuantityOnHand above its ReorderPoint and between MinimumStock
        // and MaximumStock. For the first powder, that is 500 on hand against a reorder point of
        // 100, a minimum of 50 and a maximum of 1000. Within each item, UnitCost, AverageCost and
        // LastPurchasePrice hold the same figure.
        var items = new List<InventoryItem>
        {
            // Popular Powders with various colors and finishes
            new()
            {
                // Each powder sets CoverageSqFtPerLb to 30 and TransferEfficiency to 65, so the
                // seeded powders differ only in name, color, finish, cost and stock levels.
                // LastPurchaseDate is a day offset back from the moment of seeding. The two
                // supplies at the end leave color, finish and coverage unset and use gallons and
                // rolls instead of lbs.
                SKU = "PWD-BLK-001",
                Name = "Matte Black Powder",
                Description = "High-quality matte black powder coating",
                Category = "Powder",
                ColorName = "Matte Black",
                ColorCode = "RAL 9005",
                Finish = "Matte",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-MB-001",
                QuantityOnHand = 500.00m,
                UnitOfMeasure = "lbs",
                ReorderPoint = 100.00m,
                ReorderQuantity = 250.00m,
                MinimumStock = 50.00m,
                MaximumStock = 1000.00m,
                UnitCost = 4.50m,
                AverageCost = 4.50m,
                LastPurchasePrice = 4.50m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-30),
                CoverageSqFtPerLb = 30.00m,
                TransferEfficiency = 65.00m,
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                SKU = "PWD-WHT-001",
                Name = "Gloss White Powder",
                Description = "High-gloss white powder coating",
                Category = "Powder",
                ColorName = "Gloss White",
                ColorCode = "RAL 9010",
                Finish = "Gloss",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-GW-001",
                QuantityOnHand = 400.00m,
                UnitOfMeasure = "lbs",
                ReorderPoint = 100.00m,
                ReorderQuantity = 250.00m,
                MinimumStock = 50.00m,
                MaximumStock = 1000.00m,
                UnitCost = 4.25m,
                AverageCost = 4.25m,
                LastPurchasePrice = 4.25m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-25),
                CoverageSqFtPerLb = 30.00m,
                TransferEfficiency = 65.00m,
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                SKU = "PWD-RED-001",
                Name = "Gloss Red Powder",
                Description = "Vibrant gloss red powder coating",
                Category = "Powder",
                ColorName = "Traffic Red",
                ColorCode = "RAL 3020",
                Finish = "Gloss",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-GR-001",
                QuantityOnHand = 150.00m,
                UnitOfMeasure = "lbs",
                ReorderPoint = 50.00m,
                ReorderQuantity = 100.00m,
                MinimumStock = 25.00m,
                MaximumStock = 500.00m,
                UnitCost = 5.75m,
                AverageCost = 5.75m,
                LastPurchasePrice = 5.75m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-20),
                CoverageSqFtPerLb = 30.00m,
                TransferEfficiency = 65.00m,
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                SKU = "PWD-BLU-001",
                Name = "Metallic Blue Powder",
                Description = "Metallic blue powder coating with shimmer",
                Category = "Powder",
                ColorName = "Metallic Blue",
                ColorCode = "RAL 5002",
                Finish = "Metallic",
                Manufacturer = "Axalta",
                ManufacturerPartNumber = "AX-MB-001",
                QuantityOnHand = 200.00m,
                UnitOfMeasure = "lbs",
                ReorderPoint = 75.00m,
                ReorderQuantity = 150.00m,
                MinimumStock = 25.00m,
                MaximumStock = 500.00m,
                UnitCost = 6.25m,
                AverageCost = 6.25m,
                LastPurchasePrice = 6.25m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-15),
                CoverageSqFtPerLb = 30.00m,
                TransferEfficiency = 65.00m,
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                SKU = "PWD-GRY-001",
                Name = "Textured Gray Powder",
                Description = "Textured gray powder coating for industrial use",
                Category = "Powder",
                ColorName = "Textured Gray",
                ColorCode = "RAL 7037",
                Finish = "Textured",
                Manufacturer = "Axalta",
                ManufacturerPartNumber = "AX-TG-001",
                QuantityOnHand = 300.00m,
                UnitOfMeasure = "lbs",
                ReorderPoint = 75.00m,
                ReorderQuantity = 150.00m,
                MinimumStock = 50.00m,
                MaximumStock = 600.00m,
                UnitCost = 5.00m,
                AverageCost = 5.00m,
                LastPurchasePrice = 5.00m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-10),
                CoverageSqFtPerLb = 30.00m,
                TransferEfficiency = 65.00m,
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                SKU = "PWD-YEL-001",
                Name = "Safety Yellow Powder",
                Description = "High-visibility safety yellow powder coating",
                Category = "Powder",
                ColorName = "Safety Yellow",
                ColorCode = "RAL 1003",
                Finish = "Gloss",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-SY-001",
                QuantityOnHand = 125.00m,
                UnitOfMeasure = "lbs",
                ReorderPoint = 50.00m,
                ReorderQuantity = 100.00m,
                MinimumStock = 25.00m,
                MaximumStock = 400.00m,
                UnitCost = 5.50m,
                AverageCost = 5.50m,
                LastPurchasePrice = 5.50m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-5),
                CoverageSqFtPerLb = 30.00m,
                TransferEfficiency = 65.00m,
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                SKU = "PWD-ORG-001",
                Name = "Orange Powder",
                Description = "Bright orange powder coating",
                Category = "Powder",
                ColorName = "Pure Orange",
                ColorCode = "RAL 2004",
                Finish = "Gloss",
                Manufacturer = "Axalta",
                ManufacturerPartNumber = "AX-PO-001",
                QuantityOnHand = 100.00m,
                UnitOfMeasure = "lbs",
                ReorderPoint = 40.00m,
                ReorderQuantity = 80.00m,
                MinimumStock = 20.00m,
                MaximumStock = 300.00m,
                UnitCost = 5.85m,
                AverageCost = 5.85m,
                LastPurchasePrice = 5.85m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-12),
                CoverageSqFtPerLb = 30.00m,
                TransferEfficiency = 65.00m,
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                SKU = "PWD-GRN-001",
                Name = "Forest Green Powder",
                Description = "Deep forest green powder coating",
                Category = "Powder",
                ColorName = "Forest Green",
                ColorCode = "RAL 6009",
                Finish = "Matte",
                Manufacturer = "Tiger Drylac",
                ManufacturerPartNumber = "TG-FG-001",
                QuantityOnHand = 175.00m,
                UnitOfMeasure = "lbs",
                ReorderPoint = 60.00m,
                ReorderQuantity = 120.00m,
                MinimumStock = 30.00m,
                MaximumStock = 400.00m,
                UnitCost = 5.25m,
                AverageCost = 5.25m,
                LastPurchasePrice = 5.25m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-8),
                CoverageSqFtPerLb = 30.00m,
                TransferEfficiency = 65.00m,
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                SKU = "CLN-001",
                Name = "Pre-Treatment Cleaner",
                Description = "Industrial degreaser and cleaner",
                Category = "Cleaner",
                QuantityOnHand = 50.00m,
                UnitOfMeasure = "gallons",
                ReorderPoint = 10.00m,
                ReorderQuantity = 25.00m,
                MinimumStock = 5.00m,
                MaximumStock = 100.00m,
                UnitCost = 12.50m,
                AverageCost = 12.50m,
                LastPurchasePrice = 12.50m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-20),
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            },
            new()
            {
                SKU = "MSK-001",
                Name = "High-Temp Masking Tape",
                Description = "Heat-resistant masking tape for powder coating",
                Category = "Masking",
                QuantityOnHand = 200.00m,
                UnitOfMeasure = "rolls",
                ReorderPoint = 50.00m,
                ReorderQuantity = 100.00m,
                MinimumStock = 25.00m,
                MaximumStock = 500.00m,
                UnitCost = 8.75m,
                AverageCost = 8.75m,
                LastPurchasePrice = 8.75m,
                LastPurchaseDate = DateTime.UtcNow.AddDays(-15),
                IsActive = true,
                CompanyId = defaultCompany.Id,
                CreatedAt = DateTime.UtcNow
            }
        };

        // AddRangeAsync only starts tracking the items; the save below inserts all ten together.
        await context.InventoryItems.AddRangeAsync(items);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Creates one operating-cost row for the company when none exists. An existing row is left
    /// alone however it was edited, and no second row is ever added.
    /// </summary>
    private static async Task SeedOperatingCostsAsync(ApplicationDbContext context, Company defaultCompany)
    {
        // Check if operating costs already exist
        var existingCosts = await context.CompanyOperatingCosts
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(c => c.CompanyId == defaultCompany.Id);

        if (existingCosts != null)
        {
            return; // Already seeded
        }

        // RushChargeType is the text Percentage, with RushChargePercentage 25 and
        // RushChargeFixedAmount 0, so only the percentage field holds a non-zero rush value.
        // Percent-style fields are written as whole figures: 30.00 in GeneralMarkupPercentage and
        // 7.50 in TaxPercent. Every other property keeps the entity's defaults.
        var operatingCosts = new CompanyOperatingCosts
        {
            CompanyId = defaultCompany.Id,
            StandardLaborRate = 25.00m,
            OvenOperatingCostPerHour = 15.00m,
            SandblasterCostPerHour = 12.00m,
            CoatingBoothCostPerHour = 10.00m,
            // Pricing parameters
            PowderCoatingCostPerSqFt = 0.85m,
            GeneralMarkupPercentage = 30.00m,
            RushChargeType = "Percentage",
            RushChargePercentage = 25.00m,
            RushChargeFixedAmount = 0.00m,
            TaxPercent = 7.50m,
            CreatedAt = DateTime.UtcNow
        };

        // Adds and saves this single row.
        await context.CompanyOperatingCosts.AddAsync(operatingCosts);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Seeds the default template set for one company, or nothing if that company has any template
    /// at all. A template missing from an existing set is not filled in.
    /// </summary>
    private static async Task SeedNotificationTemplatesAsync(ApplicationDbContext context, Company company)
    {
        // Idempotent — skip if this company already has templates
        if (await context.NotificationTemplates.IgnoreQueryFilters().AnyAsync(t => t.CompanyId == company.Id))
            return;

        // The list comes from the public builder, so the seeded set is exactly what that builder
        // returns for this company id.
        var templates = BuildDefaultNotificationTemplates(company.Id);

        await context.NotificationTemplates.AddRangeAsync(templates);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Builds a new list of ten templates tagged with the given company id without touching the
    /// database; the caller decides whether to add and save them. Seven use Email and three use
    /// Sms. The type is not unique: JobReadyForPickup and JobCompleted each have an Email and an
    /// Sms entry, so type and channel together tell them apart. The Sms templates set Subject to
    /// null, use plain text and end with opt-out wording. CreatedAt is read separately for each
    /// template.
    /// </summary>
    public static List<NotificationTemplate> BuildDefaultNotificationTemplates(int companyId) =>
    [
        new NotificationTemplate
        {
            // Placeholders use the {{name}} form. {{quoteExpiry}}, {{jobDueDate}},
            // {{invoiceDueDate}} and {{balanceDue}} sit directly against the surrounding text, so
            // whatever replaces them must bring its own leading space or punctuation, or be empty.
            // Email bodies are HTML fragments with inline styles; quotes inside them are escaped
            // for C#, and &amp; is escaped for HTML.
            NotificationType = NotificationType.QuoteSent,
            Channel = NotificationChannel.Email,
            DisplayName = "Quote Sent",
            Subject = "Your Quote {{quoteNumber}} from {{companyName}}",
            Body = "<p>Dear {{customerName}},</p>" +
                   "<p>Thank you for your interest. Quote <strong>{{quoteNumber}}</strong> for <strong>{{quoteTotal}}</strong>{{quoteExpiry}} has been prepared for your review.</p>" +
                   "<p style=\"margin:24px 0;text-align:center;\"><a href=\"{{approvalUrl}}\" style=\"background:#4f46e5;color:#fff;padding:12px 28px;border-radius:8px;text-decoration:none;font-weight:600;display:inline-block;\">View &amp; Approve Your Quote</a></p>" +
                   "<p style=\"font-size:0.85rem;color:#6b7280;\">Or copy this link: {{approvalUrl}}</p>" +
                   "<p>Thank you for choosing {{companyName}}.</p>",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        },
        new NotificationTemplate
        {
            NotificationType = NotificationType.QuoteApproved,
            Channel = NotificationChannel.Email,
            DisplayName = "Quote Approved",
            Subject = "Quote {{quoteNumber}} Approved — {{companyName}}",
            Body = "<p>Dear {{customerName}},</p>" +
                   "<p>Your quote <strong>{{quoteNumber}}</strong> has been approved. We'll be in touch to schedule the work.</p>" +
                   "<p>Thank you for choosing {{companyName}}.</p>",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        },
        new NotificationTemplate
        {
            NotificationType = NotificationType.JobStatusChanged,
            Channel = NotificationChannel.Email,
            DisplayName = "Job Status Updated",
            Subject = "Job {{jobNumber}} Status Update — {{companyName}}",
            Body = "<p>Dear {{customerName}},</p>" +
                   "<p>Your job <strong>{{jobNumber}}</strong> status is now: <strong>{{jobStatus}}</strong>.{{jobDueDate}}</p>" +
                   "<p>Thank you for choosing {{companyName}}.</p>",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        },
        new NotificationTemplate
        {
            NotificationType = NotificationType.JobReadyForPickup,
            Channel = NotificationChannel.Email,
            DisplayName = "Job Ready for Pickup",
            Subject = "Job {{jobNumber}} Ready for Pickup — {{companyName}}",
            Body = "<p>Dear {{customerName}},</p>" +
                   "<p>Your job <strong>{{jobNumber}}</strong> is ready for pickup!</p>" +
                   "<p>Thank you for choosing {{companyName}}.</p>",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        },
        new NotificationTemplate
        {
            NotificationType = NotificationType.JobReadyForPickup,
            Channel = NotificationChannel.Sms,
            DisplayName = "Job Ready for Pickup (SMS)",
            Subject = null,
            Body = "{{companyName}}: Job {{jobNumber}} is ready for pickup! Reply STOP to opt out.",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        },
        new NotificationTemplate
        {
            NotificationType = NotificationType.JobCompleted,
            Channel = NotificationChannel.Email,
            DisplayName = "Job Completed",
            Subject = "Job {{jobNumber}} Complete — {{companyName}}",
            Body = "<p>Dear {{customerName}},</p>" +
                   "<p>Your job <strong>{{jobNumber}}</strong> is complete. Final price: <strong>{{finalPrice}}</strong>. It is now ready for pickup.</p>" +
                   "<p>Thank you for choosing {{companyName}}.</p>",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        },
        new NotificationTemplate
        {
            NotificationType = NotificationType.JobCompleted,
            Channel = NotificationChannel.Sms,
            DisplayName = "Job Completed (SMS)",
            Subject = null,
            Body = "{{companyName}}: Job {{jobNumber}} is done and ready for pickup! Reply STOP to opt out.",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        },
        new NotificationTemplate
        {
            NotificationType = NotificationType.SmsConsentConfirmation,
            Channel = NotificationChannel.Sms,
            DisplayName = "SMS Enrollment Confirmation",
            Subject = null,
            Body = "{{companyName}}: You're now enrolled for SMS job & pickup updates. Reply STOP at any time to opt out. Msg & data rates may apply.",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        },
        new NotificationTemplate
        {
            NotificationType = NotificationType.InvoiceSent,
            Channel = NotificationChannel.Email,
            DisplayName = "Invoice Sent",
            Subject = "Invoice {{invoiceNumber}} from {{companyName}}",
            Body = "<p>Dear {{customerName}},</p>" +
                   "<p>Please find your invoice <strong>{{invoiceNumber}}</strong> for <strong>{{invoiceTotal}}</strong> attached.{{invoiceDueDate}}</p>" +
                   "<p>Thank you for your business with {{companyName}}.</p>",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        },
        new NotificationTemplate
        {
            NotificationType = NotificationType.PaymentReceived,
            Channel = NotificationChannel.Email,
            DisplayName = "Payment Received",
            Subject = "Payment Received — Invoice {{invoiceNumber}}",
            Body = "<p>Dear {{customerName}},</p>" +
                   "<p>We have received your payment of <strong>{{paymentAmount}}</strong> on {{paymentDate}} for invoice <strong>{{invoiceNumber}}</strong>.{{balanceDue}}</p>" +
                   "<p>Thank you for your business with {{companyName}}.</p>",
            IsActive = true,
            CompanyId = companyId,
            CreatedAt = DateTime.UtcNow
        }
    ];

    /// <summary>
    /// Does two things in order. First it rewrites photo limits of 0 on existing plan rows to -1.
    /// Then it inserts the four default plans, but only if the table is still empty. The first part
    /// runs on every call, even when plans already exist.
    /// </summary>
    private static async Task SeedSubscriptionPlanConfigsAsync(ApplicationDbContext context)
    {
        // Upgrade v1 seed rows with MaxQuotePhotos/MaxJobPhotos = 0 to new defaults
        var staleRows = await context.SubscriptionPlanConfigs
            .IgnoreQueryFilters()
            .Where(c => c.MaxQuotePhotos == 0 || c.MaxJobPhotos == 0)
            .ToListAsync();
        // For example, a row with MaxQuotePhotos 0 and MaxJobPhotos 12 comes out as -1 and 12, and
        // a row with both at 0 gets -1 for both. Rows whose limits are all non-zero are not
        // selected and stay as they are.
        if (staleRows.Count > 0)
        {
            foreach (var row in staleRows)
            {
                if (row.MaxQuotePhotos == 0) row.MaxQuotePhotos = -1;
                if (row.MaxJobPhotos == 0)   row.MaxJobPhotos   = -1;
            }
            // One save for every upgraded row, run only when at least one row was selected.
            await context.SaveChangesAsync();
        }

        // Existence is checked across all plan configs, ignoring query filters, not per company. A
        // single row of any kind stops the insert.
        if (await context.SubscriptionPlanConfigs.IgnoreQueryFilters().AnyAsync())
            return;

        // Limit values: -1 = unlimited.
        var planConfigs = new List<SubscriptionPlanConfig>
        {
            new()
            {
                // Each plan has its own SortOrder from 1 to 4 and CompanyId 0. MaxQuotePhotos and
                // MaxJobPhotos are not set, so they take the entity's defaults. AnnualPrice is ten
                // times MonthlyPrice for the three higher plans: 29 gives 290, 79 gives 790 and
                // 199 gives 1990. Starter's 19.99 times ten is 199.90, and it is set to 199.
                Plan            = (int)SubscriptionPlan.Starter,
                DisplayName     = "Starter",
                Description     = "Try it out — ideal for solo operators or very small shops",
                MaxUsers        = 1,
                MaxActiveJobs   = 1,
                MaxCustomers    = 25,
                MaxQuotes       = 10,
                MaxCatalogItems = 25,
                MonthlyPrice    = 19.99m,
                AnnualPrice     = 199m,
                IsActive        = true,
                SortOrder       = 1,
                CompanyId       = 0,
                CreatedAt       = DateTime.UtcNow
            },
            new()
            {
                Plan            = (int)SubscriptionPlan.Basic,
                DisplayName     = "Basic",
                Description     = "Perfect for small shops getting started",
                MaxUsers        = 3,
                MaxActiveJobs   = 50,
                MaxCustomers    = 100,
                MaxQuotes       = 50,
                MaxCatalogItems = 100,
                MonthlyPrice    = 29m,
                AnnualPrice     = 290m,
                IsActive        = true,
                SortOrder       = 2,
                CompanyId       = 0,
                CreatedAt       = DateTime.UtcNow
            },
            new()
            {
                Plan            = (int)SubscriptionPlan.Pro,
                DisplayName     = "Pro",
                Description     = "For growing businesses with more capacity needs",
                MaxUsers        = 10,
                MaxActiveJobs   = 250,
                MaxCustomers    = 1000,
                MaxQuotes       = 500,
                MaxCatalogItems = 500,
                MonthlyPrice    = 79m,
                AnnualPrice     = 790m,
                IsActive        = true,
                SortOrder       = 3,
                CompanyId       = 0,
                CreatedAt       = DateTime.UtcNow
            },
            new()
            {
                Plan            = (int)SubscriptionPlan.Enterprise,
                DisplayName     = "Enterprise",
                Description     = "Unlimited capacity for large operations",
                MaxUsers        = -1,
                MaxActiveJobs   = -1,
                MaxCustomers    = -1,
                MaxQuotes       = -1,
                MaxCatalogItems = -1,
                MonthlyPrice    = 199m,
                AnnualPrice     = 1990m,
                IsActive        = true,
                SortOrder       = 4,
                CompanyId       = 0,
                CreatedAt       = DateTime.UtcNow
            }
        };

        // Adds the four plans and saves them together.
        await context.SubscriptionPlanConfigs.AddRangeAsync(planConfigs);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Seeds a 33-account chart for the given company in one save. It stops when the company
    /// already has any account not marked deleted, so an existing chart is never extended with
    /// missing numbers.
    /// </summary>
    public static async Task SeedChartOfAccountsAsync(ApplicationDbContext context, Company company)
    {
        // Because of the explicit !a.IsDeleted test, a company whose accounts are all soft-deleted
        // gets the full chart again, next to the deleted rows. IgnoreQueryFilters removes any
        // global filter, so only the two conditions written here decide.
        if (await context.Accounts.IgnoreQueryFilters().AnyAsync(a => a.CompanyId == company.Id && !a.IsDeleted))
            return;

        // One timestamp shared by all 33 rows, so the whole chart carries an identical CreatedAt.
        var now = DateTime.UtcNow;
        // AccountNumber values are four-digit strings, so text order matches numeric order, and
        // each section stays inside the range named in its comment. There are 7 asset, 5
        // liability, 3 equity, 3 revenue, 3 cost-of-goods and 12 expense accounts. IsSystem is
        // true on ten: 1000, 1010, 1200, 1400, 2000, 2100, 3000, 3100, 4000 and 5000. Subtypes
        // repeat: Petty Cash uses Checking, Owner's Draw uses OwnersEquity, and the three
        // cost-of-goods accounts share CostOfGoodsSold.
        var accounts = new List<Account>
        {
            // --- ASSETS (1000–1999) ---
            new() { AccountNumber = "1000", Name = "Checking Account",        AccountType = AccountType.Asset,   AccountSubType = AccountSubType.Checking,            IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "1010", Name = "Savings Account",         AccountType = AccountType.Asset,   AccountSubType = AccountSubType.Savings,             IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "1100", Name = "Petty Cash",              AccountType = AccountType.Asset,   AccountSubType = AccountSubType.Checking,            IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "1200", Name = "Accounts Receivable",     AccountType = AccountType.Asset,   AccountSubType = AccountSubType.AccountsReceivable,  IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "1400", Name = "Inventory Asset",         AccountType = AccountType.Asset,   AccountSubType = AccountSubType.Inventory,           IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "1500", Name = "Equipment & Machinery",   AccountType = AccountType.Asset,   AccountSubType = AccountSubType.FixedAsset,          IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "1510", Name = "Vehicles",                AccountType = AccountType.Asset,   AccountSubType = AccountSubType.FixedAsset,          IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },

            // --- LIABILITIES (2000–2999) ---
            new() { AccountNumber = "2000", Name = "Accounts Payable",        AccountType = AccountType.Liability, AccountSubType = AccountSubType.AccountsPayable,   IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "2100", Name = "Credit Card",             AccountType = AccountType.Liability, AccountSubType = AccountSubType.CreditCard,         IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "2200", Name = "Sales Tax Payable",       AccountType = AccountType.Liability, AccountSubType = AccountSubType.OtherCurrentLiability,    IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "2300", Name = "Payroll Liabilities",     AccountType = AccountType.Liability, AccountSubType = AccountSubType.OtherCurrentLiability,    IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "2500", Name = "Long-Term Loan",          AccountType = AccountType.Liability, AccountSubType = AccountSubType.LongTermLiability, IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },

            // --- EQUITY (3000–3999) ---
            new() { AccountNumber = "3000", Name = "Owner's Equity",          AccountType = AccountType.Equity,  AccountSubType = AccountSubType.OwnersEquity,         IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "3100", Name = "Retained Earnings",       AccountType = AccountType.Equity,  AccountSubType = AccountSubType.RetainedEarnings,    IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "3200", Name = "Owner's Draw",            AccountType = AccountType.Equity,  AccountSubType = AccountSubType.OwnersEquity,         IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },

            // --- REVENUE (4000–4999) ---
            new() { AccountNumber = "4000", Name = "Sales Revenue",           AccountType = AccountType.Revenue, AccountSubType = AccountSubType.Sales,       IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "4100", Name = "Service Revenue",         AccountType = AccountType.Revenue, AccountSubType = AccountSubType.ServiceRevenue,     IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "4900", Name = "Other Income",            AccountType = AccountType.Revenue, AccountSubType = AccountSubType.OtherIncome,        IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },

            // --- COST OF GOODS SOLD (5000–5999) ---
            new() { AccountNumber = "5000", Name = "Cost of Goods Sold",      AccountType = AccountType.CostOfGoods,    AccountSubType = AccountSubType.CostOfGoodsSold,    IsSystem = true,  IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "5100", Name = "Powder & Materials",      AccountType = AccountType.CostOfGoods,    AccountSubType = AccountSubType.CostOfGoodsSold,    IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "5200", Name = "Direct Labor",            AccountType = AccountType.CostOfGoods,    AccountSubType = AccountSubType.CostOfGoodsSold,    IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },

            // --- EXPENSES (6000–6999) ---
            new() { AccountNumber = "6000", Name = "Rent & Lease",            AccountType = AccountType.Expense, AccountSubType = AccountSubType.Rent,       IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6100", Name = "Utilities",               AccountType = AccountType.Expense, AccountSubType = AccountSubType.Utilities,         IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6200", Name = "Supplies & Materials",    AccountType = AccountType.Expense, AccountSubType = AccountSubType.SuppliesMaterials,   IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6300", Name = "Equipment & Tools",       AccountType = AccountType.Expense, AccountSubType = AccountSubType.Equipment,  IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6400", Name = "Payroll Expense",         AccountType = AccountType.Expense, AccountSubType = AccountSubType.Payroll,    IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6500", Name = "Insurance",               AccountType = AccountType.Expense, AccountSubType = AccountSubType.Insurance,         IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6600", Name = "Vehicle & Fuel",          AccountType = AccountType.Expense, AccountSubType = AccountSubType.Vehicle,    IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6700", Name = "Office Supplies",         AccountType = AccountType.Expense, AccountSubType = AccountSubType.OfficeSupplies,         IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6800", Name = "Professional Services",   AccountType = AccountType.Expense, AccountSubType = AccountSubType.ProfessionalFees,  IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6900", Name = "Advertising & Marketing", AccountType = AccountType.Expense, AccountSubType = AccountSubType.Advertising, IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6950", Name = "Bank Charges & Fees",     AccountType = AccountType.Expense, AccountSubType = AccountSubType.BankCharges,       IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
            new() { AccountNumber = "6990", Name = "Miscellaneous Expense",   AccountType = AccountType.Expense, AccountSubType = AccountSubType.Other, IsSystem = false, IsActive = true, CompanyId = company.Id, CreatedAt = now },
        };

        // AddRangeAsync tracks the accounts, and the single save after it inserts all of them
        // together.
        await context.Accounts.AddRangeAsync(accounts);
        await context.SaveChangesAsync();
    }
}
