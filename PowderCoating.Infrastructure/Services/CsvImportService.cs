/*
 * Builds downloadable CSV templates (a header taken from an import DTO plus sample rows) and
 * imports CSV streams of customers, catalog and inventory items, quotes, jobs, appointments,
 * equipment, maintenance records, vendors, shop workers, prep services, expenses and accounts
 * through the unit of work. Every import reads the whole file into DTOs with CsvHelper, loads the
 * lookup data it needs into in-memory dictionaries keyed by normalized text, and reports per-row
 * outcomes in a CsvImportResultDto rather than throwing. The first eight imports prepare every row
 * before saving the records themselves, then save queued inserts and updates one CompleteAsync at
 * a time. Vendors, shop workers, prep services and expenses save as each row is read, while the
 * chart of accounts stages its rows and saves once at the end. Quote, job and appointment numbers
 * come from NextNumber, and StripQuotes removes a stray pair of surrounding quotes from some text
 * cells.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using PowderCoating.Application.DTOs.Import;
using PowderCoating.Application.Interfaces;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Enums;
using PowderCoating.Core.Interfaces;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace PowderCoating.Infrastructure.Services;

/// <summary>
/// Holds no state beyond the two injected services; every public method builds its own writers or
/// readers, caches and result, so calls do not see each other's lookups. The templates need no
/// database access, while each import reads and writes only through _unitOfWork.
/// </summary>
public class CsvImportService : ICsvImportService
{
    /// <summary>
    /// All repository reads and writes go through this unit of work. Imports stage entities with
    /// AddAsync or UpdateAsync, persist them with CompleteAsync, and call ClearChangeTracker when a
    /// save throws.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<CsvImportService> _logger;

    public CsvImportService(IUnitOfWork unitOfWork, ILogger<CsvImportService> logger)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    #region Template Generation

    /// <summary>
    /// Produces UTF-8 CSV bytes for a customer upload: the header row comes from the public
    /// properties of CustomerImportDto, the same names the import matches columns against, followed
    /// by one sample row. InvariantCulture fixes the comma delimiter and a dot for decimals, so
    /// numeric samples are written the same way whatever the server culture, and the import reads
    /// them back with the same culture.
    /// </summary>
    public byte[] GenerateCustomerTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<CustomerImportDto>();
        // Ends the header line; without it WriteRecord would append the sample values to the
        // header row itself.
        csv.NextRecord();

        // Write sample record
        csv.WriteRecord(new CustomerImportDto
        {
            CompanyName = "Example Company Inc.",
            ContactFirstName = "John",
            ContactLastName = "Doe",
            Email = "john@example.com",
            Phone = "555-1234",
            MobilePhone = "555-5678",
            Address = "123 Main St",
            City = "Springfield",
            State = "IL",
            ZipCode = "62701",
            Country = "USA",
            CustomerType = "Commercial",
            PricingTierCode = "Gold",
            CreditLimit = 5000,
            PaymentTerms = "Net 30",
            TaxExempt = false,
            TaxId = "12-3456789",
            IsActive = true,
            Notes = "Sample customer"
        });
        csv.NextRecord();

        // Pushes text still buffered in the StreamWriter into memoryStream before the bytes are
        // copied out. The using declarations dispose the writers only when the method returns,
        // which is after ToArray has already run, so disposal cannot be relied on to flush here.
        streamWriter.Flush();
        // ToArray copies the stream contents into a new array, so the returned bytes stay valid
        // after memoryStream is disposed.
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Same layout as the customer template, with two sample rows for CatalogItemImportDto. The
    /// CategoryPath values use '/' between levels, the separator ResolveOrCreateCategoryAsync
    /// splits on, so importing this file creates or reuses a parent category and a child under it.
    /// The first item name contains a double quote; CsvHelper writes such a field quoted with the
    /// inner quote doubled, and the reader undoes that on import.
    /// </summary>
    public byte[] GenerateCatalogItemTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<CatalogItemImportDto>();
        csv.NextRecord();

        // Write sample records
        csv.WriteRecord(new CatalogItemImportDto
        {
            CategoryPath = "Automotive/Wheels",
            ItemName = "Car Wheel - Standard 16\"",
            SKU = "WHL-16-STD",
            Description = "Standard 16 inch car wheel",
            BasePrice = 75.00m,
            ApproximateArea = 4.5m,
            EstimatedMinutes = 45,
            RequiresSandblasting = true,
            RequiresMasking = true,
            IsActive = true
        });
        csv.NextRecord();

        // A second row under a different first segment, so on import its path starts a separate
        // root category rather than sharing the first row's parent.
        csv.WriteRecord(new CatalogItemImportDto
        {
            CategoryPath = "Industrial/Railings",
            ItemName = "Handrail - 10 ft section",
            SKU = "RAIL-10FT",
            Description = "10 foot handrail section",
            BasePrice = 150.00m,
            ApproximateArea = 12.0m,
            EstimatedMinutes = 90,
            RequiresSandblasting = true,
            RequiresMasking = false,
            IsActive = true
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Two sample rows for InventoryItemImportDto. The import resolves CategoryName against
    /// existing category display names, codes and a fixed alias table, and VendorName against the
    /// company's vendor names, so the sample values only link up when such records exist; an
    /// unknown vendor just draws a warning, and an unknown category is created.
    /// </summary>
    public byte[] GenerateInventoryItemTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<InventoryItemImportDto>();
        csv.NextRecord();

        // Write sample records
        csv.WriteRecord(new InventoryItemImportDto
        {
            SKU = "PWD-BLK-001",
            ItemName = "Black Powder Coating",
            Description = "Gloss black powder coat for general metal work",
            CategoryName = "Powder",
            Manufacturer = "Tiger Drylac",
            ManufacturerPartNumber = "049/90005",
            ColorName = "Black",
            ColorCode = "RAL 9005",
            Finish = "Gloss",
            VendorName = "Tiger Drylac USA",
            VendorPartNumber = "TD-BLK-9005",
            QuantityInStock = 500,
            UnitOfMeasure = "lbs",
            UnitCost = 3.50m,
            LastPurchasePrice = 3.50m,
            ReorderPoint = 100,
            ReorderQuantity = 200,
            MinimumStock = 50,
            MaximumStock = 1000,
            CoverageSqFtPerLb = 30,
            TransferEfficiencyPct = 65,
            Location = "Shelf A-1",
            IsActive = true,
            Notes = "Glossy finish"
        });
        csv.NextRecord();

        csv.WriteRecord(new InventoryItemImportDto
        {
            SKU = "PWD-WHT-001",
            ItemName = "White Powder Coating",
            Description = "Bright white powder coat",
            CategoryName = "Powder",
            Manufacturer = "Tiger Drylac",
            ManufacturerPartNumber = "049/90010",
            ColorName = "White",
            ColorCode = "RAL 9010",
            Finish = "Gloss",
            VendorName = "Tiger Drylac USA",
            VendorPartNumber = "TD-WHT-9010",
            QuantityInStock = 350,
            UnitOfMeasure = "lbs",
            UnitCost = 3.75m,
            LastPurchasePrice = 3.75m,
            ReorderPoint = 75,
            ReorderQuantity = 150,
            MinimumStock = 25,
            MaximumStock = 500,
            CoverageSqFtPerLb = 30,
            TransferEfficiencyPct = 65,
            Location = "Shelf A-2",
            IsActive = true,
            Notes = "Bright white"
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// One sample quote. The dates are computed from DateTime.Today when the template is generated,
    /// so the sample is current, with the expiration 30 days after the quote date. The amounts
    /// agree (500 + 40 = 540), but the import stores Subtotal, TaxAmount and Total as given and
    /// does not recompute Total from the other two.
    /// </summary>
    public byte[] GenerateQuoteTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<QuoteImportDto>();
        csv.NextRecord();

        // Write sample record
        csv.WriteRecord(new QuoteImportDto
        {
            QuoteNumber = "QT-2601-0001", // Leave blank to auto-generate
            CustomerEmail = "customer@example.com", // Must exist in database
            Status = "Draft",
            QuoteDate = DateTime.Today,
            ExpirationDate = DateTime.Today.AddDays(30),
            Subtotal = 500.00m,
            TaxAmount = 40.00m,
            Total = 540.00m,
            Notes = "Sample quote",
            TermsAndConditions = "Net 30"
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// One sample job, scheduled seven days and due fourteen days after today. Its Status and
    /// Priority values match the codes the job import falls back to when a cell is blank or
    /// unknown, PENDING and NORMAL, because the import upper-cases the cell before looking it up.
    /// </summary>
    public byte[] GenerateJobTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<JobImportDto>();
        csv.NextRecord();

        // Write sample record
        csv.WriteRecord(new JobImportDto
        {
            JobNumber = "JOB-2601-0001", // Leave blank to auto-generate
            CustomerEmail = "customer@example.com", // Must exist in database
            Status = "Pending",
            Priority = "Normal",
            ScheduledDate = DateTime.Today.AddDays(7),
            DueDate = DateTime.Today.AddDays(14),
            FinalPrice = 750.00m,
            CustomerPO = "PO-12345",
            SpecialInstructions = "Handle with care",
            Notes = "Sample job"
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// One sample appointment three days ahead. DateTime.Today is local midnight, so the two
    /// AddHours calls give a one-hour slot on that day; the import copies ScheduledStart and
    /// ScheduledEnd as read and does not compare them.
    /// </summary>
    public byte[] GenerateAppointmentTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<AppointmentImportDto>();
        csv.NextRecord();

        // Write sample record
        csv.WriteRecord(new AppointmentImportDto
        {
            AppointmentNumber = "APT-2601-0001", // Leave blank to auto-generate
            CustomerEmail = "customer@example.com", // Must exist in database
            AppointmentType = "Consultation", // Must match a type in AppointmentTypeLookup
            ScheduledStart = DateTime.Today.AddDays(3).AddHours(10), // 10 AM
            ScheduledEnd = DateTime.Today.AddDays(3).AddHours(11), // 11 AM
            Status = "Scheduled", // Must match a status in AppointmentStatusLookup
            Title = "Initial Consultation",
            Description = "Discuss project requirements",
            Location = "Main Office",
            Notes = "Customer requested morning appointment"
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// One sample equipment row. PurchaseDate lies two years before today and WarrantyExpiration
    /// one year after. Status is parsed on import with Enum.TryParse after removing spaces and
    /// ignoring case, and an unmatched value falls back to Operational with a warning.
    /// </summary>
    public byte[] GenerateEquipmentTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<EquipmentImportDto>();
        csv.NextRecord();

        // Write sample record
        csv.WriteRecord(new EquipmentImportDto
        {
            EquipmentName = "Powder Coating Oven #1",
            EquipmentNumber = "EQ-001", // Optional: Leave blank to auto-generate
            EquipmentType = "Oven", // Required field
            Manufacturer = "Coating Solutions Inc",
            Model = "CS-3000",
            SerialNumber = "SN-123456789",
            PurchaseDate = DateTime.Today.AddYears(-2),
            PurchasePrice = 25000.00m,
            WarrantyExpiration = DateTime.Today.AddYears(1),
            Location = "Production Floor - Bay 1",
            RecommendedMaintenanceIntervalDays = 90,
            Status = "Operational", // Must match an EquipmentStatus enum value
            IsActive = true,
            Notes = "Regular maintenance required quarterly"
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// One sample maintenance row naming the equipment from the equipment template, so importing
    /// the equipment file first lets this row find its equipment by name. TotalCost 225 equals
    /// LaborCost 150 plus PartsCost 75, the same sum the import computes when that cell is empty.
    /// </summary>
    public byte[] GenerateMaintenanceTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<MaintenanceImportDto>();
        csv.NextRecord();

        // Write sample record
        csv.WriteRecord(new MaintenanceImportDto
        {
            EquipmentName = "Powder Coating Oven #1",
            MaintenanceType = "Preventive", // Required field - e.g., Preventive, Corrective, Emergency, Inspection
            ScheduledDate = DateTime.Today.AddDays(30),
            Status = "Scheduled", // Must match a MaintenanceStatus enum value
            Priority = "Normal", // Must match a MaintenancePriority enum value
            LaborCost = 150.00m,
            PartsCost = 75.00m,
            TotalCost = 225.00m, // Optional: Auto-calculated as LaborCost + PartsCost if not provided
            Description = "Quarterly maintenance check",
            Notes = "Check heating elements and seals"
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    #endregion

    #region Import Methods

    /// <summary>
    /// Imports customers in two phases. The first loop validates each row, resolves its pricing
    /// tier and either applies the row to the stored customer with the same email (trimmed,
    /// ignoring case) or builds a new Customer; nothing is saved there. The second phase saves each
    /// queued insert with its own CompleteAsync and then each queued update, so one failed row does
    /// not undo the others. Result messages therefore list inserts first, then updates, rather than
    /// following file order.
    /// </summary>
    public async Task<CsvImportResultDto> ImportCustomersAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        // Row 1 in messages is the first record after the header line; the counter advances at the
        // top of the loop so even rejected rows keep their position.
        int rowNumber = 0;

        try
        {
            // Disposing the StreamReader at the end of the try block also disposes csvStream, so
            // callers cannot reuse the stream after this method returns.
            using var reader = new StreamReader(csvStream);
            // With HeaderValidated and MissingFieldFound set to null, CsvHelper throws neither for
            // DTO properties that have no column nor for short rows; such properties keep their
            // default, which is null for the nullable ones. Column names are still matched to
            // property names exactly, so a header spelled 'email' instead of 'Email' leaves Email
            // null and every row then fails the required-Email check.
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            // Registers the empty string as a null value for string properties, so an empty cell
            // arrives as null rather than an empty string, which is what lets the ?? fallbacks
            // below keep stored values. A cell holding only spaces is not empty: it arrives as
            // spaces, trims to an empty string and does overwrite the stored value.
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            // ToList reads and converts the whole file before any database work. A cell that
            // cannot be converted, such as text in the CreditLimit column, throws here, so the run
            // ends in the fatal branch with no rows processed.
            var records = csv.GetRecords<CustomerImportDto>().ToList();
            // TotalRows is the number of parsed records, including rows later rejected by
            // validation.
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} customers for company {CompanyId}", records.Count, companyId);

            // Get all existing customers and pricing tiers once at the start (performance optimization)
            var existingCustomers = await _unitOfWork.Customers.FindAsync(c => !string.IsNullOrEmpty(c.Email));
            // Keys are stored emails lower-cased but not trimmed, while lookups below use the
            // trimmed, lower-cased row email. ToDictionary throws on a repeated key, so two stored
            // customers whose emails differ only in case end the run in the fatal branch.
            var customerDict = existingCustomers.ToDictionary(c => c.Email.ToLower(), c => c);

            // PricingTierCode in the file is matched against TierName, upper-cased on both sides;
            // two tiers whose names are equal after upper-casing make ToDictionary throw as well.
            var pricingTiers = await _unitOfWork.PricingTiers.FindAsync(pt => true);
            var pricingTierDict = pricingTiers.ToDictionary(pt => pt.TierName.ToUpper(), pt => pt);

            // Separate into updates and inserts
            var customersToUpdate = new List<(int RowNumber, Customer Customer, string Email)>();
            // Queued work keeps the file row number so save-time messages can still point at the
            // right row; updates also keep the cleaned email for their message.
            var customersToInsert = new List<(int RowNumber, Customer Customer)>();

            foreach (var record in records)
            {
                rowNumber++;

                // Validate
                if (string.IsNullOrWhiteSpace(record.Email))
                {
                    // Validation failures add to Errors but leave ErrorCount unchanged in this
                    // method; ErrorCount here grows only in the save phase, including skipped
                    // in-file duplicates.
                    result.Errors.Add($"Row {rowNumber}: Email is required.");
                    continue;
                }

                // Blank is rejected here, so IsCommercial below is never derived from a missing
                // value; any non-blank text passes this check.
                if (string.IsNullOrWhiteSpace(record.CustomerType))
                {
                    result.Errors.Add($"Row {rowNumber}: CustomerType is required.");
                    continue;
                }

                // Check if customer already exists
                var cleanEmail = record.Email.Trim();
                // The tier is resolved before the update-or-insert choice so both paths share it.
                // Example: a cell ' gold ' trims and upper-cases to 'GOLD' and matches a tier
                // named 'Gold'; a blank cell leaves pricingTierId null with no warning; an unknown
                // code warns and also leaves it null.
                int? pricingTierId = null;
                if (!string.IsNullOrWhiteSpace(record.PricingTierCode))
                {
                    if (pricingTierDict.TryGetValue(record.PricingTierCode.Trim().ToUpper(), out var tier))
                    {
                        pricingTierId = tier.Id;
                    }
                    else
                    {
                        result.Warnings.Add($"Row {rowNumber}: Pricing tier '{record.PricingTierCode}' not found. Customer will have no tier assigned.");
                    }
                }

                // The stored customer object is changed in memory right here, before any save, and
                // is then queued. Text fields take the trimmed file value and fall back to the
                // stored value when the cell is empty, whereas IsCommercial is recomputed from the
                // row every time.
                if (customerDict.TryGetValue(cleanEmail.ToLower(), out var existingCustomer))
                {
                    // Queue for update
                    existingCustomer.CompanyName = record.CompanyName?.Trim() ?? existingCustomer.CompanyName;
                    existingCustomer.ContactFirstName = record.ContactFirstName?.Trim() ?? existingCustomer.ContactFirstName;
                    existingCustomer.ContactLastName = record.ContactLastName?.Trim() ?? existingCustomer.ContactLastName;
                    // CustomerType "Commercial" (any case) marks a commercial customer; any other value
                    // marks a non-commercial one.
                    existingCustomer.IsCommercial = record.CustomerType.Trim().Equals("Commercial", StringComparison.OrdinalIgnoreCase);
                    // Because of ??, neither a blank nor an unknown tier code removes a tier the
                    // customer already has; the import can assign or change a tier but not clear
                    // one.
                    existingCustomer.PricingTierId = pricingTierId ?? existingCustomer.PricingTierId;
                    existingCustomer.Phone = record.Phone?.Trim() ?? existingCustomer.Phone;
                    existingCustomer.MobilePhone = record.MobilePhone?.Trim() ?? existingCustomer.MobilePhone;
                    existingCustomer.Address = record.Address?.Trim() ?? existingCustomer.Address;
                    existingCustomer.City = record.City?.Trim() ?? existingCustomer.City;
                    existingCustomer.State = record.State?.Trim() ?? existingCustomer.State;
                    existingCustomer.ZipCode = record.ZipCode?.Trim() ?? existingCustomer.ZipCode;
                    // An empty cell is read as null, so it keeps the stored value.
                    existingCustomer.Country = record.Country?.Trim() ?? existingCustomer.Country;
                    // Nullable number and flag columns follow the same rule: an empty cell
                    // converts to null and keeps CreditLimit, IsTaxExempt and IsActive as stored,
                    // while 0 or false in the cell does overwrite.
                    existingCustomer.CreditLimit = record.CreditLimit ?? existingCustomer.CreditLimit;
                    existingCustomer.PaymentTerms = record.PaymentTerms?.Trim() ?? existingCustomer.PaymentTerms;
                    existingCustomer.IsTaxExempt = record.TaxExempt ?? existingCustomer.IsTaxExempt;
                    existingCustomer.TaxId = record.TaxId?.Trim() ?? existingCustomer.TaxId;
                    existingCustomer.IsActive = record.IsActive ?? existingCustomer.IsActive;
                    existingCustomer.GeneralNotes = record.Notes?.Trim() ?? existingCustomer.GeneralNotes;
                    existingCustomer.UpdatedAt = DateTime.UtcNow;

                    // If the same existing email appears on two rows, both rows queue the same
                    // object; the later row's values have already overwritten the earlier ones, so
                    // both saves write the later row and both count as successes.
                    customersToUpdate.Add((rowNumber, existingCustomer, cleanEmail));
                }
                else
                {
                    // Queue for insert
                    var newCustomer = new Customer
                    {
                        CompanyId = companyId,
                        CompanyName = record.CompanyName?.Trim(),
                        ContactFirstName = record.ContactFirstName?.Trim(),
                        ContactLastName = record.ContactLastName?.Trim(),
                        Email = cleanEmail,
                        Phone = record.Phone?.Trim(),
                        MobilePhone = record.MobilePhone?.Trim(),
                        Address = record.Address?.Trim(),
                        City = record.City?.Trim(),
                        State = record.State?.Trim(),
                        ZipCode = record.ZipCode?.Trim(),
                        Country = record.Country?.Trim() ?? "USA",
                        IsCommercial = record.CustomerType.Trim().Equals("Commercial", StringComparison.OrdinalIgnoreCase),
                        PricingTierId = pricingTierId,
                        CreditLimit = record.CreditLimit ?? 0,
                        PaymentTerms = record.PaymentTerms?.Trim(),
                        IsTaxExempt = record.TaxExempt ?? false,
                        TaxId = record.TaxId?.Trim(),
                        IsActive = record.IsActive ?? true,
                        GeneralNotes = record.Notes?.Trim(),
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // New customers get the company from the parameter and these defaults when
                    // cells are empty: Country 'USA', CreditLimit 0, not tax exempt and active.
                    // The email is trimmed but keeps its case. customerDict is not updated here,
                    // so a second row with the same new email is also queued as an insert and is
                    // caught in the save phase.
                    customersToInsert.Add((rowNumber, newCustomer));
                }
            }

            // Track emails already processed in this import to detect duplicates within the CSV
            var processedEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Process inserts
            foreach (var (insertRowNumber, newCustomer) in customersToInsert)
            {
                // Rows are checked against emails saved earlier in this loop, ignoring case. For
                // two rows carrying the same new email that differs only in case, the first is
                // saved and the second is skipped with a warning that still counts in ErrorCount.
                try
                {
                    // Check for duplicate email within this import batch
                    if (processedEmails.Contains(newCustomer.Email))
                    {
                        result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate email {newCustomer.Email} (already processed in this CSV).");
                        result.ErrorCount++;
                        continue;
                    }

                    // Each insert is saved on its own, so a constraint failure affects only this
                    // row; the cost is one database round trip per customer.
                    await _unitOfWork.Customers.AddAsync(newCustomer);
                    await _unitOfWork.CompleteAsync();
                    // The email joins the set only after a successful save, so if the first row
                    // with an email fails, a later row with the same email still gets its own
                    // attempt.
                    processedEmails.Add(newCustomer.Email);
                    result.SuccessCount++;
                }
                catch (Exception ex) when (ex.InnerException?.Message.Contains("duplicate key") == true)
                {
                    // Email already exists in database, skip it
                    result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate customer email {newCustomer.Email} (already exists in database).");
                    // Reaching this branch needs the when filter to hold: the inner exception's
                    // message must contain 'duplicate key'. With no inner exception the
                    // null-conditional yields null, the comparison with true is false, and the
                    // general catch below records the row as a database error instead. Either way
                    // the row counts in ErrorCount, although this branch writes its message to
                    // Warnings.
                    result.ErrorCount++;
                    _logger.LogWarning("Duplicate email {Email} detected during insert at row {RowNumber}", newCustomer.Email, insertRowNumber);
                    // Without clearing, the rejected Customer would stay staged in the unit of
                    // work and the next CompleteAsync would send it again, failing the following
                    // inserts too.
                    _unitOfWork.ClearChangeTracker();
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {insertRowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error inserting customer at row {RowNumber}", insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            // Batch update all records at once
            foreach (var (updateRowNumber, customer, email) in customersToUpdate)
            {
                try
                {
                    // Updates run after all inserts. UpdateAsync marks each customer again before
                    // saving, which matters because an insert failure above clears the tracker and
                    // detaches the customers loaded at the start.
                    await _unitOfWork.Customers.UpdateAsync(customer);
                    await _unitOfWork.CompleteAsync();
                    // An updated row counts both as a success and in WarningCount. WarningCount
                    // counts only updates, so it can be lower than Warnings.Count, which also
                    // holds tier and duplicate messages.
                    result.WarningCount++;
                    result.Warnings.Add($"Row {updateRowNumber}: Updated existing customer {email}.");
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {updateRowNumber}: Database error during update - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error updating customer at row {RowNumber}", updateRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Import completed: {SuccessCount} succeeded, {ErrorCount} failed", result.SuccessCount, result.ErrorCount);

            // A run counts as successful when at least one row was saved, even if others failed;
            // an empty file gives TotalRows 0 and Success false with no error message.
            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            // Exceptions outside the per-row blocks land here, such as a malformed file, a failed
            // conversion or a failing lookup query. Counters keep whatever they held, and rows
            // already saved stay saved.
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing customers");
        }

        return result;
    }

    /// <summary>
    /// Imports catalog items in the same two phases as customers, matching stored items by SKU
    /// (trimmed and upper-cased). Unlike customers, categories named by CategoryPath are found or
    /// created, and saved, during the first loop through ResolveOrCreateCategoryAsync.
    /// revenueAccountId and cogsAccountId are applied only to newly inserted items; updated items
    /// keep their accounts.
    /// </summary>
    public async Task<CsvImportResultDto> ImportCatalogItemsAsync(Stream csvStream, int companyId,
        int? revenueAccountId = null, int? cogsAccountId = null)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<CatalogItemImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} catalog items for company {CompanyId}", records.Count, companyId);

            // Get all existing catalog items and categories once at the start (performance optimization)
            var existingItems = await _unitOfWork.CatalogItems.FindAsync(i => !string.IsNullOrEmpty(i.SKU));
            // Stored SKUs are upper-cased but not trimmed as keys; two stored SKUs equal after
            // upper-casing make ToDictionary throw and end the run in the fatal branch.
            var itemDict = existingItems.ToDictionary(i => i.SKU.ToUpper(), i => i);

            // Maps category paths to ids for the whole call. ResolveOrCreateCategoryAsync fills
            // it, so later rows sharing a path or a prefix of it reuse the ids without querying
            // again.
            var categoryPathCache = new Dictionary<string, int>();

            // Separate into updates and inserts
            var itemsToUpdate = new List<(int RowNumber, CatalogItem Item, string SKU)>();
            var itemsToInsert = new List<(int RowNumber, CatalogItem Item)>();

            foreach (var record in records)
            {
                rowNumber++;

                // Validate
                if (string.IsNullOrWhiteSpace(record.SKU))
                {
                    result.Errors.Add($"Row {rowNumber}: SKU is required.");
                    continue;
                }

                if (string.IsNullOrWhiteSpace(record.ItemName))
                {
                    result.Errors.Add($"Row {rowNumber}: ItemName is required.");
                    continue;
                }

                // Resolve category
                int? categoryId = null;
                if (!string.IsNullOrWhiteSpace(record.CategoryPath))
                {
                    // Categories are created and saved here, before any item is saved, so they
                    // remain even if this row is later rejected or its item fails to save. A blank
                    // CategoryPath leaves categoryId null, which on update clears the item's
                    // category.
                    categoryId = await ResolveOrCreateCategoryAsync(record.CategoryPath, companyId, categoryPathCache);
                }

                // Check if catalog item already exists
                var cleanSKU = record.SKU.Trim();
                if (itemDict.TryGetValue(cleanSKU.ToUpper(), out var existingItem))
                {
                    // Queue for update
                    existingItem.Name = record.ItemName.Trim();
                    // Description, CategoryId and ApproximateArea are overwritten unconditionally,
                    // so empty cells clear them; price, minutes, the two flags and IsActive fall
                    // back to the stored values when their cells are empty. Name takes the
                    // validated ItemName.
                    existingItem.Description = record.Description?.Trim();
                    existingItem.CategoryId = categoryId;
                    existingItem.DefaultPrice = record.BasePrice ?? existingItem.DefaultPrice;
                    existingItem.ApproximateArea = record.ApproximateArea;
                    existingItem.DefaultEstimatedMinutes = record.EstimatedMinutes ?? existingItem.DefaultEstimatedMinutes;
                    existingItem.DefaultRequiresSandblasting = record.RequiresSandblasting ?? existingItem.DefaultRequiresSandblasting;
                    existingItem.DefaultRequiresMasking = record.RequiresMasking ?? existingItem.DefaultRequiresMasking;
                    existingItem.IsActive = record.IsActive ?? existingItem.IsActive;
                    existingItem.UpdatedAt = DateTime.UtcNow;

                    // A SKU repeated for a stored item queues the same object twice; the last
                    // row's values win and both saves count.
                    itemsToUpdate.Add((rowNumber, existingItem, cleanSKU));
                }
                else
                {
                    // Queue for insert
                    var newItem = new CatalogItem
                    {
                        CompanyId = companyId,
                        SKU = cleanSKU,
                        Name = record.ItemName.Trim(),
                        Description = record.Description?.Trim(),
                        CategoryId = categoryId,
                        DefaultPrice = record.BasePrice ?? 0,
                        ApproximateArea = record.ApproximateArea,
                        DefaultEstimatedMinutes = record.EstimatedMinutes ?? 0,
                        DefaultRequiresSandblasting = record.RequiresSandblasting ?? false,
                        DefaultRequiresMasking = record.RequiresMasking ?? false,
                        IsActive = record.IsActive ?? true,
                        RevenueAccountId = revenueAccountId,
                        CogsAccountId = cogsAccountId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // New items default to price 0, 0 minutes, no sandblasting, no masking and
                    // active. The account ids come from the parameters and may be null.
                    itemsToInsert.Add((rowNumber, newItem));
                }
            }

            // Track SKUs already processed in this import to detect duplicates within the CSV
            var processedSKUs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Process inserts
            foreach (var (insertRowNumber, newItem) in itemsToInsert)
            {
                // Only SKUs absent from the database reach this loop, since stored ones were
                // routed to updates. The set catches a new SKU repeated in the file, ignoring
                // case; the first row saved wins.
                try
                {
                    // Check for duplicate SKU within this import batch
                    if (processedSKUs.Contains(newItem.SKU))
                    {
                        result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate SKU {newItem.SKU} (already processed in this CSV).");
                        result.ErrorCount++;
                        continue;
                    }

                    await _unitOfWork.CatalogItems.AddAsync(newItem);
                    await _unitOfWork.CompleteAsync();
                    processedSKUs.Add(newItem.SKU);
                    result.SuccessCount++;
                }
                catch (Exception ex) when (ex.InnerException?.Message.Contains("duplicate key") == true)
                {
                    // SKU already exists in database, skip it
                    result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate catalog item SKU {newItem.SKU} (already exists in database).");
                    result.ErrorCount++;
                    _logger.LogWarning("Duplicate SKU {SKU} detected during insert at row {RowNumber}", newItem.SKU, insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {insertRowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error inserting catalog item at row {RowNumber}", insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            // Batch update all records at once
            foreach (var (updateRowNumber, item, sku) in itemsToUpdate)
            {
                try
                {
                    await _unitOfWork.CatalogItems.UpdateAsync(item);
                    await _unitOfWork.CompleteAsync();
                    // As with customers, updated rows count in both SuccessCount and WarningCount.
                    result.WarningCount++;
                    result.Warnings.Add($"Row {updateRowNumber}: Updated existing catalog item {sku}.");
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {updateRowNumber}: Database error during update - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error updating catalog item at row {RowNumber}", updateRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Import completed: {SuccessCount} succeeded, {ErrorCount} failed", result.SuccessCount, result.ErrorCount);

            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing catalog items");
        }

        return result;
    }

    /// <summary>
    /// Imports inventory items in one preparation loop and one save loop, with different rules from
    /// the customer and catalog imports. A SKU that matches an active item is skipped, not updated;
    /// a SKU that matches a soft-deleted item restores and overwrites that item; any other SKU is
    /// inserted. Categories are matched by name, code or alias and created when missing, and both
    /// SkippedCount and ErrorCount are used. The account parameters go to new items and, when
    /// given, to restored ones.
    /// </summary>
    public async Task<CsvImportResultDto> ImportInventoryItemsAsync(Stream csvStream, int companyId,
        int? inventoryAccountId = null, int? cogsAccountId = null)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<InventoryItemImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} inventory items for company {CompanyId}", records.Count, companyId);

            // Get existing inventory items once, including soft-deleted ones so they can be reactivated on re-import
            var existingItems = await _unitOfWork.InventoryItems.FindAsync(
                i => i.CompanyId == companyId,
                ignoreQueryFilters: true);
            // Each dictionary uses the trimmed, upper-cased SKU as key with an ignore-case
            // comparer. Two items in the same group with equal SKUs make ToDictionary throw,
            // ending the run in the fatal branch; an active and a deleted item sharing a SKU do
            // not clash, and a row with that SKU is skipped because the active check comes first.
            var itemDictActive = existingItems
                .Where(i => !i.IsDeleted)
                .ToDictionary(i => i.SKU.Trim().ToUpper(), i => i, StringComparer.OrdinalIgnoreCase);

            var itemDictDeleted = existingItems
                .Where(i => i.IsDeleted)
                .ToDictionary(i => i.SKU.Trim().ToUpper(), i => i, StringComparer.OrdinalIgnoreCase);

            // Get vendor dictionary by CompanyName (case-insensitive)
            var vendors = await _unitOfWork.Vendors.GetAllAsync();
            // Vendors are loaded in full and filtered to this company in memory. Grouping by the
            // upper-cased name keeps the first vendor for a repeated name instead of throwing.
            var vendorDict = vendors
                .Where(v => v.CompanyId == companyId)
                .GroupBy(v => v.CompanyName.ToUpper())
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // Fetch existing inventory categories for this company
            var existingCategories = await _unitOfWork.InventoryCategoryLookups.GetAllAsync();
            var categoryList = existingCategories
                .Where(c => c.CompanyId == companyId)
                .ToList();

            // Build combined lookup: DisplayName and CategoryCode -> entity
            var categoryLookup = new Dictionary<string, InventoryCategoryLookup>(StringComparer.OrdinalIgnoreCase);
            // TryAdd keeps the first category for a key, so if one category's DisplayName equals
            // another's CategoryCode, that text resolves to whichever came first in list order.
            foreach (var c in categoryList)
            {
                categoryLookup.TryAdd(c.DisplayName, c);
                categoryLookup.TryAdd(c.CategoryCode, c);
            }

            // Common name -> category code alias mapping for flexible matching
            var categoryAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Powder Coatings", "POWDER" },
                { "Powder Coating", "POWDER" },
                { "Powders", "POWDER" },
                { "Primers", "PRIMER" },
                { "Cleaners", "CLEANER" },
                { "Masking", "MASKING" },
                { "Masking Tape", "MASKING" },
                { "Abrasive", "ABRASIVE" },
                { "Abrasives", "ABRASIVE" },
                { "Blast Media", "ABRASIVE" },
                { "Chemicals", "CHEMICAL" },
                { "Consumable", "CONSUMABLE" },
                { "Tools & Equipment", "TOOL" },
                { "Equipment", "TOOL" },
                { "General", "OTHER" }
            };

            // Items to restore or insert
            var itemsToSave = new List<(int RowNumber, InventoryItem Item, string SKU)>();

            foreach (var record in records)
            {
                rowNumber++;

                // Each row has its own try here, so an exception while preparing one row, such as
                // a failed category save, records an error and moves on. Validation failures in
                // this method add to ErrorCount as well as Errors.
                try
                {
                    // Validate
                    if (string.IsNullOrWhiteSpace(record.SKU))
                    {
                        result.Errors.Add($"Row {rowNumber}: SKU is required.");
                        result.ErrorCount++;
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(record.ItemName))
                    {
                        result.Errors.Add($"Row {rowNumber}: ItemName is required.");
                        result.ErrorCount++;
                        continue;
                    }

                    // Check if inventory item already exists (case-insensitive)
                    if (itemDictActive.ContainsKey(record.SKU.Trim().ToUpper()))
                    {
                        // Existing active items are not changed by this import; the row counts as
                        // skipped, not as an error.
                        result.Warnings.Add($"Row {rowNumber}: Inventory item with SKU '{record.SKU.Trim()}' already exists. Skipping.");
                        result.SkippedCount++;
                        continue;
                    }

                    // Check for duplicates within this import batch
                    if (itemsToSave.Any(x => x.SKU.Equals(record.SKU, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Compares against SKUs already queued in this run, ignoring case, so the
                        // first row with a SKU wins and later repeats count as skipped.
                        result.Warnings.Add($"Row {rowNumber}: Duplicate SKU '{record.SKU}' found in import file. Skipping.");
                        result.SkippedCount++;
                        continue;
                    }

                    // Resolve or auto-create the inventory category
                    InventoryCategoryLookup? category = null;
                    // Resolution order: an exact display name or code, then the alias table, then
                    // creation. Example: 'Powders' is not a name or code, the alias table maps it
                    // to 'POWDER', and the company's POWDER category is used if there is one; if
                    // there is none, a new category is created with display name 'Powders' and
                    // code 'POWDERS', not 'POWDER'.
                    if (!string.IsNullOrWhiteSpace(record.CategoryName))
                    {
                        var categoryName = record.CategoryName.Trim();

                        // Try exact match by DisplayName or CategoryCode
                        if (!categoryLookup.TryGetValue(categoryName, out category))
                        {
                            // Try alias mapping
                            if (categoryAliases.TryGetValue(categoryName, out var aliasCode))
                            {
                                categoryLookup.TryGetValue(aliasCode, out category);
                            }
                        }

                        // Auto-create unknown categories on-the-fly
                        if (category == null)
                        {
                            // The code is the upper-cased name with every character other than A
                            // to Z and 0 to 9 replaced by an underscore. Example: 'Spray Guns &
                            // Tips' becomes 'SPRAY_GUNS___TIPS', the space, ampersand and space
                            // between the last two words each turning into one underscore;
                            // accented letters are replaced too.
                            var categoryCode = System.Text.RegularExpressions.Regex
                                .Replace(categoryName.ToUpper(), "[^A-Z0-9]", "_");

                            category = new InventoryCategoryLookup
                            {
                                CompanyId = companyId,
                                CategoryCode = categoryCode,
                                DisplayName = categoryName,
                                DisplayOrder = 99,
                                IsActive = true,
                                IsSystemDefined = false,
                                IsCoating = false,
                                CreatedAt = DateTime.UtcNow,
                                UpdatedAt = DateTime.UtcNow
                            };
                            // The category is saved at once so it has an Id for
                            // InventoryCategoryId below. It stays saved even if this row's item is
                            // later rejected or fails.
                            await _unitOfWork.InventoryCategoryLookups.AddAsync(category);
                            await _unitOfWork.CompleteAsync();

                            // Add to lookup caches so subsequent rows with same category reuse it
                            categoryLookup[category.DisplayName] = category;
                            categoryLookup[category.CategoryCode] = category;
                            categoryList.Add(category);
                        }
                    }

                    int? vendorId = null;
                    if (!string.IsNullOrWhiteSpace(record.VendorName))
                    {
                        // Vendor dictionary uses ToUpper() as key, so use ToUpper() for lookup
                        if (vendorDict.TryGetValue(record.VendorName.Trim().ToUpper(), out var vendor))
                        {
                            vendorId = vendor.Id;
                        }
                        else
                        {
                            result.Warnings.Add($"Row {rowNumber}: Vendor '{record.VendorName}' not found. Item will have no primary vendor assigned.");
                        }
                    }

                    if (itemDictDeleted.TryGetValue(record.SKU.Trim().ToUpper(), out var softDeletedItem))
                    {
                        // Restore the soft-deleted record — reuse the existing Id to avoid unique constraint violation
                        softDeletedItem.IsDeleted = false;
                        softDeletedItem.Name = record.ItemName.Trim();
                        softDeletedItem.Description = record.Description?.Trim();
                        softDeletedItem.InventoryCategoryId = category?.Id ?? softDeletedItem.InventoryCategoryId;
                        softDeletedItem.Category = category?.DisplayName
                            ?? record.CategoryName?.Trim()
                            ?? softDeletedItem.Category;
                        // On restore, the manufacturer, color, finish, vendor part number,
                        // location, description and notes fields are overwritten as read, so empty
                        // cells clear them, while category, vendor, unit, costs, stock limits,
                        // coverage and efficiency fall back to the stored values.
                        softDeletedItem.Manufacturer = record.Manufacturer?.Trim();
                        softDeletedItem.ManufacturerPartNumber = record.ManufacturerPartNumber?.Trim();
                        softDeletedItem.ColorName = record.ColorName?.Trim();
                        softDeletedItem.ColorCode = record.ColorCode?.Trim();
                        softDeletedItem.Finish = record.Finish?.Trim();
                        softDeletedItem.PrimaryVendorId = vendorId ?? softDeletedItem.PrimaryVendorId;
                        softDeletedItem.VendorPartNumber = record.VendorPartNumber?.Trim();
                        // Stock on hand is not kept from the deleted item: an empty
                        // QuantityInStock resets it to 0.
                        softDeletedItem.QuantityOnHand = record.QuantityInStock ?? 0;
                        softDeletedItem.UnitOfMeasure = record.UnitOfMeasure?.Trim() ?? softDeletedItem.UnitOfMeasure;
                        softDeletedItem.UnitCost = record.UnitCost ?? softDeletedItem.UnitCost;
                        // Falls back in order: the LastPurchasePrice cell, then UnitCost, then the
                        // stored value. Example: LastPurchasePrice empty and UnitCost 3.50 gives
                        // 3.50; both empty keeps the stored price.
                        softDeletedItem.LastPurchasePrice = record.LastPurchasePrice ?? record.UnitCost ?? softDeletedItem.LastPurchasePrice;
                        softDeletedItem.ReorderPoint = record.ReorderPoint ?? softDeletedItem.ReorderPoint;
                        softDeletedItem.ReorderQuantity = record.ReorderQuantity ?? softDeletedItem.ReorderQuantity;
                        softDeletedItem.MinimumStock = record.MinimumStock ?? softDeletedItem.MinimumStock;
                        softDeletedItem.MaximumStock = record.MaximumStock ?? softDeletedItem.MaximumStock;
                        softDeletedItem.CoverageSqFtPerLb = record.CoverageSqFtPerLb ?? softDeletedItem.CoverageSqFtPerLb;
                        softDeletedItem.TransferEfficiency = record.TransferEfficiencyPct ?? softDeletedItem.TransferEfficiency;
                        softDeletedItem.Location = record.Location?.Trim();
                        softDeletedItem.Notes = record.Notes?.Trim();
                        // An empty IsActive makes the restored item active rather than keeping the
                        // stored flag.
                        softDeletedItem.IsActive = record.IsActive ?? true;
                        // Account parameters replace the stored accounts only when the caller
                        // passes them.
                        softDeletedItem.InventoryAccountId = inventoryAccountId ?? softDeletedItem.InventoryAccountId;
                        softDeletedItem.CogsAccountId = cogsAccountId ?? softDeletedItem.CogsAccountId;
                        softDeletedItem.UpdatedAt = DateTime.UtcNow;

                        // A restore is reported in Warnings; it counts as a success only once the
                        // save below succeeds.
                        result.Warnings.Add($"Row {rowNumber}: SKU '{record.SKU}' was previously deleted — item restored and updated.");
                        itemsToSave.Add((rowNumber, softDeletedItem, record.SKU.Trim()));
                        continue;
                    }

                    // Queue for insert
                    var newItem = new InventoryItem
                    {
                        CompanyId = companyId,
                        SKU = record.SKU.Trim(),
                        Name = record.ItemName.Trim(),
                        Description = record.Description?.Trim(),
                        InventoryCategoryId = category?.Id,
                        Category = category?.DisplayName ?? record.CategoryName?.Trim() ?? "General",
                        Manufacturer = record.Manufacturer?.Trim(),
                        ManufacturerPartNumber = record.ManufacturerPartNumber?.Trim(),
                        ColorName = record.ColorName?.Trim(),
                        ColorCode = record.ColorCode?.Trim(),
                        Finish = record.Finish?.Trim(),
                        PrimaryVendorId = vendorId,
                        VendorPartNumber = record.VendorPartNumber?.Trim(),
                        QuantityOnHand = record.QuantityInStock ?? 0,
                        UnitOfMeasure = record.UnitOfMeasure?.Trim() ?? "units",
                        UnitCost = record.UnitCost ?? 0,
                        LastPurchasePrice = record.LastPurchasePrice ?? record.UnitCost ?? 0,
                        ReorderPoint = record.ReorderPoint ?? 0,
                        ReorderQuantity = record.ReorderQuantity ?? 0,
                        MinimumStock = record.MinimumStock ?? 0,
                        MaximumStock = record.MaximumStock ?? 0,
                        CoverageSqFtPerLb = record.CoverageSqFtPerLb,
                        TransferEfficiency = record.TransferEfficiencyPct,
                        Location = record.Location?.Trim(),
                        Notes = record.Notes?.Trim(),
                        IsActive = record.IsActive ?? true,
                        InventoryAccountId = inventoryAccountId,
                        CogsAccountId = cogsAccountId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // New items default to category text 'General', unit 'units' and zero stock,
                    // costs and limits; LastPurchasePrice uses UnitCost when its own cell is
                    // empty. The trimmed SKU stored with the item is what the in-file duplicate
                    // check compares against.
                    itemsToSave.Add((rowNumber, newItem, record.SKU.Trim()));
                }
                catch (Exception ex)
                {
                    // The row is not queued; rows already queued are unaffected.
                    result.Errors.Add($"Row {rowNumber}: {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogWarning(ex, "Error processing inventory item at row {RowNumber}", rowNumber);
                }
            }

            // Process restores and inserts
            foreach (var (saveRowNumber, item, sku) in itemsToSave)
            {
                try
                {
                    // Restored items come from the database and carry their Id; new items still
                    // have Id 0, so this tells an update from an insert.
                    if (item.Id > 0)
                    {
                        await _unitOfWork.InventoryItems.UpdateAsync(item);
                    }
                    else
                    {
                        await _unitOfWork.InventoryItems.AddAsync(item);
                    }
                    await _unitOfWork.CompleteAsync();
                    result.SuccessCount++;
                }
                catch (Microsoft.EntityFrameworkCore.DbUpdateException dbEx) when (dbEx.InnerException?.Message.Contains("duplicate key") == true)
                {
                    // This filter catches only DbUpdateException; other exception types go to the
                    // general catch even when their message mentions a duplicate key.
                    result.Warnings.Add($"Row {saveRowNumber}: SKU '{sku}' already exists in database (detected during save). Skipping.");
                    result.ErrorCount++;
                    _logger.LogWarning("Duplicate SKU '{SKU}' detected during save at row {RowNumber}", sku, saveRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
                catch (Exception dbEx)
                {
                    result.Errors.Add($"Row {saveRowNumber}: Database error - {dbEx.Message}");
                    result.ErrorCount++;
                    _logger.LogError(dbEx, "Error saving inventory item at row {RowNumber}", saveRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Import completed: {SuccessCount} succeeded, {ErrorCount} failed", result.SuccessCount, result.ErrorCount);

            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing inventory items");
        }

        return result;
    }

    /// <summary>
    /// Imports quotes: rows must name an existing customer by email; a row whose QuoteNumber
    /// matches a stored quote updates it, and every other valid row becomes a new quote with a
    /// generated number. Vendor and status are resolved from lookups during the first loop, which
    /// makes no database calls; the second phase saves inserts, then updates, one CompleteAsync
    /// each.
    /// </summary>
    public async Task<CsvImportResultDto> ImportQuotesAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<QuoteImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} quotes for company {CompanyId}", records.Count, companyId);

            // Get all existing quotes and customers once at the start
            var existingQuotes = await _unitOfWork.Quotes.FindAsync(q => !string.IsNullOrEmpty(q.QuoteNumber));
            // Stored quote numbers are upper-cased as keys; the row's trimmed number is
            // upper-cased the same way before lookup.
            var quoteDict = existingQuotes.ToDictionary(q => q.QuoteNumber.ToUpper(), q => q);

            // New quotes get the next free QT-yyMM-#### of this month. Soft-deleted quotes still
            // hold their numbers under the per-company unique index, so they are counted too.
            var quoteNumberPrefix = $"QT-{DateTime.UtcNow:yyMM}-";
            // The query runs once per import, and NextNumber then extends the set in memory.
            // Example: with no quotes numbered under this month's prefix, the set starts empty and
            // the first new quote gets suffix 0001, the next 0002.
            var usedQuoteNumbers = new HashSet<string>(
                (await _unitOfWork.Quotes.FindAsync(q => q.CompanyId == companyId && q.QuoteNumber.StartsWith(quoteNumberPrefix), ignoreQueryFilters: true))
                    .Select(q => q.QuoteNumber),
                StringComparer.OrdinalIgnoreCase);

            var existingCustomers = await _unitOfWork.Customers.FindAsync(c => !string.IsNullOrEmpty(c.Email));
            var customerDict = existingCustomers.ToDictionary(c => c.Email.Trim().ToLower(), c => c);

            // Separate into updates and inserts
            var quotesToUpdate = new List<(int RowNumber, Quote Quote, string QuoteNumber)>();
            var quotesToInsert = new List<(int RowNumber, Quote Quote)>();

            // Get vendor dictionary by CompanyName (case-insensitive)
            var vendors = await _unitOfWork.Vendors.GetAllAsync();
            var vendorDict = vendors
                .Where(v => v.CompanyId == companyId)
                .GroupBy(v => v.CompanyName.ToUpper())
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // Get quote status dictionary by StatusCode (case-insensitive)
            var quoteStatuses = await _unitOfWork.QuoteStatusLookups.GetAllAsync();
            // Status codes are upper-cased as keys; two codes equal after upper-casing would make
            // ToDictionary throw.
            var quoteStatusDict = quoteStatuses.ToDictionary(qs => qs.StatusCode.ToUpper(), qs => qs);

            // Validate and prepare data on main thread (no DB operations inside loop)
            foreach (var record in records)
            {
                rowNumber++;

                // Validate
                if (string.IsNullOrWhiteSpace(record.CustomerEmail))
                {
                    result.Errors.Add($"Row {rowNumber}: CustomerEmail is required.");
                    continue;
                }

                // Find customer
                if (!customerDict.TryGetValue(record.CustomerEmail.Trim().ToLower(), out var customer))
                {
                    // A row naming an unknown customer is dropped; like the other validation
                    // failures in this method it goes to Errors without raising ErrorCount.
                    result.Errors.Add($"Row {rowNumber}: Customer with email '{record.CustomerEmail}' not found.");
                    continue;
                }

                // Find vendor (optional)
                int? vendorId = null;
                // The vendor is optional. An unknown name draws a warning and leaves vendorId
                // null, which on update keeps the quote's current vendor.
                if (!string.IsNullOrWhiteSpace(record.VendorName))
                {
                    if (vendorDict.TryGetValue(record.VendorName.Trim().ToUpper(), out var vendor))
                    {
                        vendorId = vendor.Id;
                    }
                    else
                    {
                        result.Warnings.Add($"Row {rowNumber}: Vendor with name '{record.VendorName}' not found. Quote will have no vendor assigned.");
                    }
                }

                // Get status (default to "Draft")
                int statusId;
                // A known code is used as is. An unknown code warns and, like a blank cell, uses
                // the id of the DRAFT status, or 1 when no DRAFT status exists; only the unknown
                // case produces a warning.
                if (!string.IsNullOrWhiteSpace(record.Status))
                {
                    if (quoteStatusDict.TryGetValue(record.Status.ToUpper(), out var status))
                    {
                        statusId = status.Id;
                    }
                    else
                    {
                        result.Warnings.Add($"Row {rowNumber}: Unknown status '{record.Status}'. Using 'Draft' as default.");
                        statusId = quoteStatuses.FirstOrDefault(s => s.StatusCode.Equals("DRAFT", StringComparison.OrdinalIgnoreCase))?.Id ?? 1;
                    }
                }
                else
                {
                    statusId = quoteStatuses.FirstOrDefault(s => s.StatusCode.Equals("DRAFT", StringComparison.OrdinalIgnoreCase))?.Id ?? 1;
                }

                // Prepare quote (NO database operations yet)
                var quoteNumber = record.QuoteNumber?.Trim() ?? "";
                // An update needs a non-blank number that matches a stored quote. A number that
                // matches nothing does not carry over: the row is inserted and gets a generated
                // number instead.
                if (!string.IsNullOrEmpty(quoteNumber) && quoteDict.TryGetValue(quoteNumber.ToUpper(), out var existingQuote))
                {
                    // Queue for update (NO database call yet)
                    existingQuote.CustomerId = customer.Id;
                    existingQuote.VendorId = vendorId ?? existingQuote.VendorId;
                    existingQuote.QuoteStatusId = statusId;
                    // Both dates are copied from the row without a fallback, whereas the three
                    // amounts below keep stored values when their cells are empty.
                    existingQuote.QuoteDate = record.QuoteDate;
                    existingQuote.ExpirationDate = record.ExpirationDate;
                    existingQuote.SubTotal = record.Subtotal ?? existingQuote.SubTotal;
                    existingQuote.TaxAmount = record.TaxAmount ?? existingQuote.TaxAmount;
                    // Total is taken as given and not recomputed from SubTotal and TaxAmount.
                    existingQuote.Total = record.Total ?? existingQuote.Total;
                    existingQuote.Notes = record.Notes?.Trim();
                    existingQuote.Terms = record.TermsAndConditions?.Trim();
                    existingQuote.UpdatedAt = DateTime.UtcNow;

                    quotesToUpdate.Add((rowNumber, existingQuote, quoteNumber));
                }
                else
                {
                    // Queue for insert (generate QuoteNumber only - NO database call yet)
                    var newQuote = new Quote
                    {
                        CompanyId = companyId,
                        QuoteNumber = "", // Will be generated in operations phase
                        CustomerId = customer.Id,
                        VendorId = vendorId,
                        QuoteStatusId = statusId,
                        QuoteDate = record.QuoteDate,
                        ExpirationDate = record.ExpirationDate,
                        SubTotal = record.Subtotal ?? 0,
                        TaxAmount = record.TaxAmount ?? 0,
                        Total = record.Total ?? 0,
                        Notes = record.Notes?.Trim(),
                        Terms = record.TermsAndConditions?.Trim(),
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // QuoteNumber stays empty until the save phase, so generated numbers are
                    // handed out in save order.
                    quotesToInsert.Add((rowNumber, newQuote));
                }
            }

            // Track QuoteNumbers already processed in this import to detect duplicates within the CSV
            var processedQuoteNumbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Process inserts
            foreach (var (insertRowNumber, newQuote) in quotesToInsert)
            {
                try
                {
                    // Check for duplicate QuoteNumber within this import batch (only if explicitly provided)
                    if (!string.IsNullOrEmpty(newQuote.QuoteNumber) && processedQuoteNumbers.Contains(newQuote.QuoteNumber))
                    {
                        result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate quote number {newQuote.QuoteNumber} (already processed in this CSV).");
                        result.ErrorCount++;
                        continue;
                    }

                    // The number joins usedQuoteNumbers before the save. If the save then fails,
                    // the number stays taken and the next insert gets the following one, leaving a
                    // gap.
                    newQuote.QuoteNumber = NextNumber(quoteNumberPrefix, usedQuoteNumbers);
                    await _unitOfWork.Quotes.AddAsync(newQuote);
                    await _unitOfWork.CompleteAsync();
                    if (!string.IsNullOrEmpty(newQuote.QuoteNumber))
                        processedQuoteNumbers.Add(newQuote.QuoteNumber);
                    result.SuccessCount++;
                }
                catch (Exception ex) when (ex.InnerException?.Message.Contains("duplicate key") == true)
                {
                    // QuoteNumber already exists in database, skip it
                    result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate quote number {newQuote.QuoteNumber} (already exists in database).");
                    result.ErrorCount++;
                    _logger.LogWarning("Duplicate quote number {QuoteNumber} detected during insert at row {RowNumber}", newQuote.QuoteNumber, insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {insertRowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error inserting quote at row {RowNumber}", insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            // Batch update all records at once
            foreach (var (updateRowNumber, quote, quoteNumber) in quotesToUpdate)
            {
                try
                {
                    await _unitOfWork.Quotes.UpdateAsync(quote);
                    await _unitOfWork.CompleteAsync();
                    result.WarningCount++;
                    result.Warnings.Add($"Row {updateRowNumber}: Updated existing quote {quoteNumber}.");
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {updateRowNumber}: Database error during update - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error updating quote at row {RowNumber}", updateRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Import completed: {SuccessCount} succeeded, {ErrorCount} failed", result.SuccessCount, result.ErrorCount);

            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing quotes");
        }

        return result;
    }

    /// <summary>
    /// Imports jobs on the same pattern as quotes: the customer is required by email, an existing
    /// JobNumber updates that job, and other valid rows become new jobs numbered by NextNumber. A
    /// job can also be linked to a stored quote by number, and its status and priority come from
    /// lookups with PENDING and NORMAL as the fallbacks.
    /// </summary>
    public async Task<CsvImportResultDto> ImportJobsAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<JobImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} jobs for company {CompanyId}", records.Count, companyId);

            // Get all existing jobs and customers once at the start
            var existingJobs = await _unitOfWork.Jobs.FindAsync(j => !string.IsNullOrEmpty(j.JobNumber));
            // Jobs are keyed by upper-cased number for the update match, separately from
            // usedJobNumbers, which feeds numbering.
            var jobDict = existingJobs.ToDictionary(j => j.JobNumber.ToUpper(), j => j);

            // New jobs get the next free JOB-yyMM-#### of this month. Soft-deleted jobs still hold
            // their numbers under the per-company unique index, so they are counted too.
            var jobNumberPrefix = $"JOB-{DateTime.UtcNow:yyMM}-";
            var usedJobNumbers = new HashSet<string>(
                (await _unitOfWork.Jobs.FindAsync(j => j.CompanyId == companyId && j.JobNumber.StartsWith(jobNumberPrefix), ignoreQueryFilters: true))
                    .Select(j => j.JobNumber),
                StringComparer.OrdinalIgnoreCase);

            var existingCustomers = await _unitOfWork.Customers.FindAsync(c => !string.IsNullOrEmpty(c.Email));
            // Keys here are trimmed and lower-cased; the row email is trimmed and lower-cased the
            // same way.
            var customerDict = existingCustomers.ToDictionary(c => c.Email.Trim().ToLower(), c => c);

            var quotes = await _unitOfWork.Quotes.FindAsync(q => !string.IsNullOrEmpty(q.QuoteNumber));
            // Quotes are indexed by upper-cased number only to link a job to its quote; a job row
            // does not change the quote.
            var quoteDict = quotes.ToDictionary(q => q.QuoteNumber.ToUpper(), q => q);

            var jobStatuses = await _unitOfWork.JobStatusLookups.GetAllAsync();
            var jobStatusDict = jobStatuses.ToDictionary(js => js.StatusCode.ToUpper(), js => js);

            var jobPriorities = await _unitOfWork.JobPriorityLookups.GetAllAsync();
            var jobPriorityDict = jobPriorities.ToDictionary(jp => jp.PriorityCode.ToUpper(), jp => jp);

            // Separate into updates and inserts
            var jobsToUpdate = new List<(int RowNumber, Job Job, string JobNumber)>();
            var jobsToInsert = new List<(int RowNumber, Job Job)>();

            // Validate and prepare data on main thread (no DB operations inside loop)
            foreach (var record in records)
            {
                rowNumber++;

                // Validate
                if (string.IsNullOrWhiteSpace(record.CustomerEmail))
                {
                    result.Errors.Add($"Row {rowNumber}: CustomerEmail is required.");
                    continue;
                }

                // Find customer
                if (!customerDict.TryGetValue(record.CustomerEmail.Trim().ToLower(), out var customer))
                {
                    result.Errors.Add($"Row {rowNumber}: Customer with email '{record.CustomerEmail}' not found.");
                    continue;
                }

                // Find quote (optional)
                int? quoteId = null;
                // The quote link is optional. An unknown number only warns; on update a null
                // quoteId keeps the existing link, so this import can set or change a link but not
                // remove it.
                if (!string.IsNullOrWhiteSpace(record.QuoteNumber))
                {
                    if (quoteDict.TryGetValue(record.QuoteNumber.Trim().ToUpper(), out var quote))
                    {
                        quoteId = quote.Id;
                    }
                    else
                    {
                        result.Warnings.Add($"Row {rowNumber}: Quote with number '{record.QuoteNumber}' not found.");
                    }
                }

                // Get status (default to "Pending")
                int statusId;
                // Same fallback rule as quotes, with PENDING: the id of that status or 1 if it is
                // missing; only an unknown code warns.
                if (!string.IsNullOrWhiteSpace(record.Status))
                {
                    if (jobStatusDict.TryGetValue(record.Status.ToUpper(), out var status))
                    {
                        statusId = status.Id;
                    }
                    else
                    {
                        result.Warnings.Add($"Row {rowNumber}: Unknown status '{record.Status}'. Using 'Pending' as default.");
                        statusId = jobStatuses.FirstOrDefault(s => s.StatusCode.Equals("PENDING", StringComparison.OrdinalIgnoreCase))?.Id ?? 1;
                    }
                }
                else
                {
                    statusId = jobStatuses.FirstOrDefault(s => s.StatusCode.Equals("PENDING", StringComparison.OrdinalIgnoreCase))?.Id ?? 1;
                }

                // Get priority (default to "Normal")
                int? priorityId = null;
                // Priority falls back to the NORMAL priority's id, or to null when no NORMAL
                // priority exists. On update null keeps the stored priority; on insert it becomes
                // 0.
                if (!string.IsNullOrWhiteSpace(record.Priority))
                {
                    if (jobPriorityDict.TryGetValue(record.Priority.ToUpper(), out var priority))
                    {
                        priorityId = priority.Id;
                    }
                    else
                    {
                        result.Warnings.Add($"Row {rowNumber}: Unknown priority '{record.Priority}'. Using 'Normal' as default.");
                        priorityId = jobPriorities.FirstOrDefault(p => p.PriorityCode.Equals("NORMAL", StringComparison.OrdinalIgnoreCase))?.Id;
                    }
                }
                else
                {
                    priorityId = jobPriorities.FirstOrDefault(p => p.PriorityCode.Equals("NORMAL", StringComparison.OrdinalIgnoreCase))?.Id;
                }

                // Prepare job (NO database operations yet)
                var jobNumber = record.JobNumber?.Trim() ?? "";
                // Same matching rule as quotes: only a non-blank number found among stored jobs
                // updates; an unmatched number is replaced by a generated one on insert.
                if (!string.IsNullOrEmpty(jobNumber) && jobDict.TryGetValue(jobNumber.ToUpper(), out var existingJob))
                {
                    // Queue for update (NO database call yet)
                    existingJob.CustomerId = customer.Id;
                    existingJob.QuoteId = quoteId ?? existingJob.QuoteId;
                    existingJob.JobStatusId = statusId;
                    existingJob.JobPriorityId = priorityId ?? existingJob.JobPriorityId;
                    // Dates, CustomerPO, SpecialInstructions and notes are overwritten as read, so
                    // empty cells clear them; FinalPrice keeps its stored value when empty.
                    existingJob.ScheduledDate = record.ScheduledDate;
                    existingJob.DueDate = record.DueDate;
                    existingJob.FinalPrice = record.FinalPrice ?? existingJob.FinalPrice;
                    existingJob.CustomerPO = record.CustomerPO?.Trim();
                    existingJob.SpecialInstructions = record.SpecialInstructions?.Trim();
                    existingJob.InternalNotes = record.Notes?.Trim();
                    existingJob.UpdatedAt = DateTime.UtcNow;

                    jobsToUpdate.Add((rowNumber, existingJob, jobNumber));
                }
                else
                {
                    // Queue for insert (generate JobNumber only - NO database call yet)
                    var newJob = new Job
                    {
                        CompanyId = companyId,
                        JobNumber = "", // Will be generated in operations phase
                        CustomerId = customer.Id,
                        QuoteId = quoteId,
                        JobStatusId = statusId,
                        JobPriorityId = priorityId ?? 0,
                        ScheduledDate = record.ScheduledDate,
                        DueDate = record.DueDate,
                        FinalPrice = record.FinalPrice ?? 0,
                        CustomerPO = record.CustomerPO?.Trim(),
                        SpecialInstructions = record.SpecialInstructions?.Trim(),
                        InternalNotes = record.Notes?.Trim(),
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // JobNumber is assigned in the save phase by NextNumber, in save order.
                    jobsToInsert.Add((rowNumber, newJob));
                }
            }

            // Track JobNumbers already processed in this import to detect duplicates within the CSV
            var processedJobNumbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Process inserts
            foreach (var (insertRowNumber, newJob) in jobsToInsert)
            {
                try
                {
                    // Check for duplicate JobNumber within this import batch (only if explicitly provided)
                    if (!string.IsNullOrEmpty(newJob.JobNumber) && processedJobNumbers.Contains(newJob.JobNumber))
                    {
                        result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate job number {newJob.JobNumber} (already processed in this CSV).");
                        result.ErrorCount++;
                        continue;
                    }

                    // Same reservation rule as for quotes: the number stays in usedJobNumbers even
                    // if this save fails.
                    newJob.JobNumber = NextNumber(jobNumberPrefix, usedJobNumbers);
                    await _unitOfWork.Jobs.AddAsync(newJob);
                    await _unitOfWork.CompleteAsync();
                    if (!string.IsNullOrEmpty(newJob.JobNumber))
                        processedJobNumbers.Add(newJob.JobNumber);
                    result.SuccessCount++;
                }
                catch (Exception ex) when (ex.InnerException?.Message.Contains("duplicate key") == true)
                {
                    // JobNumber already exists in database, skip it
                    result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate job number {newJob.JobNumber} (already exists in database).");
                    result.ErrorCount++;
                    _logger.LogWarning("Duplicate job number {JobNumber} detected during insert at row {RowNumber}", newJob.JobNumber, insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {insertRowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error inserting job at row {RowNumber}", insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            // Batch update all records at once
            foreach (var (updateRowNumber, job, jobNumber) in jobsToUpdate)
            {
                try
                {
                    await _unitOfWork.Jobs.UpdateAsync(job);
                    await _unitOfWork.CompleteAsync();
                    result.WarningCount++;
                    result.Warnings.Add($"Row {updateRowNumber}: Updated existing job {jobNumber}.");
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {updateRowNumber}: Database error during update - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error updating job at row {RowNumber}", updateRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Import completed: {SuccessCount} succeeded, {ErrorCount} failed", result.SuccessCount, result.ErrorCount);

            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing jobs");
        }

        return result;
    }

    /// <summary>
    /// Imports appointments on the quote pattern, with one difference in validation: the
    /// appointment type must resolve, by code or display name, or the row is rejected, and a blank
    /// type uses the first active type. Status falls back to SCHEDULED. Matching a stored
    /// AppointmentNumber updates that appointment; other valid rows are inserted with generated
    /// numbers and a capacity of 1.
    /// </summary>
    public async Task<CsvImportResultDto> ImportAppointmentsAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<AppointmentImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} appointments for company {CompanyId}", records.Count, companyId);

            // Get all existing appointments and customers once at the start
            var existingAppointments = await _unitOfWork.Appointments.FindAsync(a => !string.IsNullOrEmpty(a.AppointmentNumber));
            // Appointments are keyed by upper-cased number for the update match; the same loaded
            // list also feeds the used-number set below.
            var appointmentDict = existingAppointments.ToDictionary(a => a.AppointmentNumber.ToUpper(), a => a);

            // New appointments get the next free APT-yyMM-#### of this month among the company's
            // appointments (appointment numbers have no unique index).
            var appointmentNumberPrefix = $"APT-{DateTime.UtcNow:yyMM}-";
            // Built from the appointments already loaded above instead of a second query, narrowed
            // to this company and this month's prefix, ignoring case.
            var usedAppointmentNumbers = new HashSet<string>(
                existingAppointments
                    .Where(a => a.CompanyId == companyId && a.AppointmentNumber.StartsWith(appointmentNumberPrefix, StringComparison.OrdinalIgnoreCase))
                    .Select(a => a.AppointmentNumber),
                StringComparer.OrdinalIgnoreCase);

            var existingCustomers = await _unitOfWork.Customers.FindAsync(c => !string.IsNullOrEmpty(c.Email));
            var customerDict = existingCustomers.ToDictionary(c => c.Email.ToLower(), c => c);

            var appointmentTypes = await _unitOfWork.AppointmentTypeLookups.GetAllAsync();
            // Type codes are upper-cased as keys; the display-name fallback below searches the
            // full list instead.
            var appointmentTypeDict = appointmentTypes.ToDictionary(at => at.TypeCode.ToUpper(), at => at);

            var appointmentStatuses = await _unitOfWork.AppointmentStatusLookups.GetAllAsync();
            var appointmentStatusDict = appointmentStatuses.ToDictionary(asl => asl.StatusCode.ToUpper(), asl => asl);

            // Separate into updates and inserts
            var appointmentsToUpdate = new List<(int RowNumber, Appointment Appointment, string AppointmentNumber)>();
            var appointmentsToInsert = new List<(int RowNumber, Appointment Appointment)>();

            // Validate and prepare data on main thread (no DB operations inside loop)
            foreach (var record in records)
            {
                rowNumber++;

                // Validate
                if (string.IsNullOrWhiteSpace(record.CustomerEmail))
                {
                    result.Errors.Add($"Row {rowNumber}: CustomerEmail is required.");
                    continue;
                }

                // Find customer
                if (!customerDict.TryGetValue(record.CustomerEmail.Trim().ToLower(), out var customer))
                {
                    result.Errors.Add($"Row {rowNumber}: Customer with email '{record.CustomerEmail}' not found.");
                    continue;
                }

                // Get appointment type (default to first active type if not specified)
                int appointmentTypeId;
                // Example: 'consultation' upper-cases to 'CONSULTATION' and matches a type with
                // that code; if none has it, a type whose DisplayName equals the text ignoring
                // case is used; if neither exists the row is rejected with an error. A blank cell
                // takes the first active type in the order the lookup returned them.
                if (!string.IsNullOrWhiteSpace(record.AppointmentType))
                {
                    if (appointmentTypeDict.TryGetValue(record.AppointmentType.ToUpper(), out var appointmentType))
                    {
                        appointmentTypeId = appointmentType.Id;
                    }
                    else
                    {
                        // Fall back to matching by display name
                        var typeByName = appointmentTypes.FirstOrDefault(at => at.DisplayName.Equals(record.AppointmentType, StringComparison.OrdinalIgnoreCase));
                        if (typeByName == null)
                        {
                            result.Errors.Add($"Row {rowNumber}: Appointment type '{record.AppointmentType}' not found.");
                            continue;
                        }
                        appointmentTypeId = typeByName.Id;
                    }
                }
                else
                {
                    // Use first active appointment type as default
                    var defaultType = appointmentTypes.FirstOrDefault(at => at.IsActive);
                    if (defaultType == null)
                    {
                        result.Errors.Add($"Row {rowNumber}: No appointment type specified and no default type available.");
                        continue;
                    }
                    appointmentTypeId = defaultType.Id;
                }

                // Get status (default to "Scheduled")
                int statusId;
                // An unknown status warns and, like a blank one, uses the SCHEDULED status id, or
                // 1 when that status is missing.
                if (!string.IsNullOrWhiteSpace(record.Status))
                {
                    if (appointmentStatusDict.TryGetValue(record.Status.ToUpper(), out var status))
                    {
                        statusId = status.Id;
                    }
                    else
                    {
                        result.Warnings.Add($"Row {rowNumber}: Unknown status '{record.Status}'. Using 'Scheduled' as default.");
                        statusId = appointmentStatuses.FirstOrDefault(s => s.StatusCode.Equals("SCHEDULED", StringComparison.OrdinalIgnoreCase))?.Id ?? 1;
                    }
                }
                else
                {
                    statusId = appointmentStatuses.FirstOrDefault(s => s.StatusCode.Equals("SCHEDULED", StringComparison.OrdinalIgnoreCase))?.Id ?? 1;
                }

                // Prepare appointment (NO database operations yet)
                var appointmentNumber = record.AppointmentNumber?.Trim() ?? "";
                // Same rule as quotes: an unmatched number is not kept, and the insert gets a
                // generated one.
                if (!string.IsNullOrEmpty(appointmentNumber) && appointmentDict.TryGetValue(appointmentNumber.ToUpper(), out var existingAppointment))
                {
                    // Queue for update (NO database call yet)
                    existingAppointment.CustomerId = customer.Id;
                    existingAppointment.AppointmentTypeId = appointmentTypeId;
                    existingAppointment.AppointmentStatusId = statusId;
                    // Times and text fields are overwritten as read, so empty cells clear the
                    // text; Capacity is not touched on update.
                    existingAppointment.ScheduledStartTime = record.ScheduledStart;
                    existingAppointment.ScheduledEndTime = record.ScheduledEnd;
                    existingAppointment.Title = record.Title?.Trim();
                    existingAppointment.Description = record.Description?.Trim();
                    existingAppointment.Location = record.Location?.Trim();
                    existingAppointment.Notes = record.Notes?.Trim();
                    existingAppointment.UpdatedAt = DateTime.UtcNow;

                    appointmentsToUpdate.Add((rowNumber, existingAppointment, appointmentNumber));
                }
                else
                {
                    // Queue for insert (generate AppointmentNumber only - NO database call yet)
                    var newAppointment = new Appointment
                    {
                        CompanyId = companyId,
                        AppointmentNumber = "", // Will be generated in operations phase
                        CustomerId = customer.Id,
                        AppointmentTypeId = appointmentTypeId,
                        AppointmentStatusId = statusId,
                        ScheduledStartTime = record.ScheduledStart,
                        ScheduledEndTime = record.ScheduledEnd,
                        Title = record.Title?.Trim(),
                        Description = record.Description?.Trim(),
                        Location = record.Location?.Trim(),
                        Capacity = 1,
                        Notes = record.Notes?.Trim(),
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // New appointments get Capacity 1; the number is assigned in the save phase.
                    appointmentsToInsert.Add((rowNumber, newAppointment));
                }
            }

            // Track AppointmentNumbers already processed in this import to detect duplicates within the CSV
            var processedAppointmentNumbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Process inserts
            foreach (var (insertRowNumber, newAppointment) in appointmentsToInsert)
            {
                try
                {
                    // Check for duplicate AppointmentNumber within this import batch (only if explicitly provided)
                    if (!string.IsNullOrEmpty(newAppointment.AppointmentNumber) && processedAppointmentNumbers.Contains(newAppointment.AppointmentNumber))
                    {
                        result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate appointment number {newAppointment.AppointmentNumber} (already processed in this CSV).");
                        result.ErrorCount++;
                        continue;
                    }

                    // Generated from usedAppointmentNumbers, which already holds the company's
                    // numbers under this month's prefix.
                    newAppointment.AppointmentNumber = NextNumber(appointmentNumberPrefix, usedAppointmentNumbers);
                    await _unitOfWork.Appointments.AddAsync(newAppointment);
                    await _unitOfWork.CompleteAsync();
                    if (!string.IsNullOrEmpty(newAppointment.AppointmentNumber))
                        processedAppointmentNumbers.Add(newAppointment.AppointmentNumber);
                    result.SuccessCount++;
                }
                catch (Exception ex) when (ex.InnerException?.Message.Contains("duplicate key") == true)
                {
                    // AppointmentNumber already exists in database, skip it
                    result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate appointment number {newAppointment.AppointmentNumber} (already exists in database).");
                    result.ErrorCount++;
                    _logger.LogWarning("Duplicate appointment number {AppointmentNumber} detected during insert at row {RowNumber}", newAppointment.AppointmentNumber, insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {insertRowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error inserting appointment at row {RowNumber}", insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            // Batch update all records at once
            foreach (var (updateRowNumber, appointment, appointmentNumber) in appointmentsToUpdate)
            {
                try
                {
                    await _unitOfWork.Appointments.UpdateAsync(appointment);
                    await _unitOfWork.CompleteAsync();
                    result.WarningCount++;
                    result.Warnings.Add($"Row {updateRowNumber}: Updated existing appointment {appointmentNumber}.");
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {updateRowNumber}: Database error during update - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error updating appointment at row {RowNumber}", updateRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Import completed: {SuccessCount} succeeded, {ErrorCount} failed", result.SuccessCount, result.ErrorCount);

            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing appointments");
        }

        return result;
    }

    /// <summary>
    /// Imports equipment, matching stored equipment by name (trimmed, ignoring case) and updating
    /// it, or inserting new equipment. Status comes from the EquipmentStatus enum. Unlike the quote
    /// and job imports, no number is generated here and the save phase has no in-file duplicate
    /// check.
    /// </summary>
    public async Task<CsvImportResultDto> ImportEquipmentAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<EquipmentImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} equipment records for company {CompanyId}", records.Count, companyId);

            // Get all existing equipment once at the start
            var existingEquipment = await _unitOfWork.Equipment.FindAsync(e => !string.IsNullOrEmpty(e.EquipmentName));
            // Keys are stored names upper-cased; two stored items whose names are equal after
            // upper-casing make ToDictionary throw, ending the run in the fatal branch.
            var equipmentDict = existingEquipment.ToDictionary(e => e.EquipmentName.ToUpper(), e => e);

            // Separate into updates and inserts
            var equipmentToUpdate = new List<(int RowNumber, Equipment Equipment, string EquipmentName)>();
            var equipmentToInsert = new List<(int RowNumber, Equipment Equipment)>();

            // Validate and prepare data on main thread (no DB operations inside loop)
            foreach (var record in records)
            {
                rowNumber++;

                // Validate
                if (string.IsNullOrWhiteSpace(record.EquipmentName))
                {
                    result.Errors.Add($"Row {rowNumber}: EquipmentName is required.");
                    continue;
                }

                // EquipmentType is free text; only blank is rejected.
                if (string.IsNullOrWhiteSpace(record.EquipmentType))
                {
                    result.Errors.Add($"Row {rowNumber}: EquipmentType is required.");
                    continue;
                }

                // Get equipment status
                EquipmentStatus status = EquipmentStatus.Operational;
                // Spaces are removed and case is ignored before parsing, so 'operational' and
                // 'Operational' both match. Enum.TryParse also accepts numeric text, so a digit
                // string parses even if no member has that value. A blank cell keeps Operational
                // without a warning.
                if (!string.IsNullOrWhiteSpace(record.Status))
                {
                    if (!Enum.TryParse<EquipmentStatus>(record.Status.Replace(" ", ""), true, out status))
                    {
                        result.Warnings.Add($"Row {rowNumber}: Equipment status '{record.Status}' not recognized. Using 'Operational' as default.");
                        status = EquipmentStatus.Operational;
                    }
                }

                // Prepare equipment (NO database operations yet)
                var equipmentName = record.EquipmentName.Trim();
                // A name that matches a stored item updates it. The dictionary is not extended
                // with new names, so a new name on two rows is queued as two inserts.
                if (equipmentDict.TryGetValue(equipmentName.ToUpper(), out var existingEquip))
                {
                    // Queue for update (NO database call yet)
                    existingEquip.EquipmentNumber = record.EquipmentNumber?.Trim() ?? existingEquip.EquipmentNumber;
                    existingEquip.EquipmentType = record.EquipmentType.Trim();
                    // Manufacturer, model, serial number, both dates, location and notes are
                    // overwritten as read, so empty cells clear them; EquipmentNumber above and
                    // price, interval and IsActive keep stored values when empty, and Status is
                    // set on every update.
                    existingEquip.Manufacturer = record.Manufacturer?.Trim();
                    existingEquip.Model = record.Model?.Trim();
                    existingEquip.SerialNumber = record.SerialNumber?.Trim();
                    existingEquip.PurchaseDate = record.PurchaseDate;
                    existingEquip.PurchasePrice = record.PurchasePrice ?? existingEquip.PurchasePrice;
                    existingEquip.WarrantyExpiration = record.WarrantyExpiration;
                    existingEquip.Location = record.Location?.Trim();
                    existingEquip.RecommendedMaintenanceIntervalDays = record.RecommendedMaintenanceIntervalDays ?? existingEquip.RecommendedMaintenanceIntervalDays;
                    existingEquip.Status = status;
                    existingEquip.IsActive = record.IsActive ?? existingEquip.IsActive;
                    existingEquip.Notes = record.Notes?.Trim();
                    existingEquip.UpdatedAt = DateTime.UtcNow;

                    equipmentToUpdate.Add((rowNumber, existingEquip, equipmentName));
                }
                else
                {
                    // Queue for insert (generate EquipmentNumber only if not provided - NO database call yet)
                    var newEquipment = new Equipment
                    {
                        CompanyId = companyId,
                        EquipmentName = equipmentName,
                        EquipmentNumber = record.EquipmentNumber?.Trim(), // Will be auto-generated in operations phase if blank
                        EquipmentType = record.EquipmentType.Trim(),
                        Manufacturer = record.Manufacturer?.Trim(),
                        Model = record.Model?.Trim(),
                        SerialNumber = record.SerialNumber?.Trim(),
                        PurchaseDate = record.PurchaseDate,
                        PurchasePrice = record.PurchasePrice ?? 0,
                        WarrantyExpiration = record.WarrantyExpiration,
                        Location = record.Location?.Trim(),
                        RecommendedMaintenanceIntervalDays = record.RecommendedMaintenanceIntervalDays ?? 0,
                        Status = status,
                        IsActive = record.IsActive ?? true,
                        Notes = record.Notes?.Trim(),
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    // New equipment defaults to price 0, an interval of 0 days and active;
                    // EquipmentNumber stays null when its cell is empty.
                    equipmentToInsert.Add((rowNumber, newEquipment));
                }
            }

            // Process inserts
            foreach (var (insertRowNumber, newEquipment) in equipmentToInsert)
            {
                // Each insert is saved alone; two queued rows with the same new name are both
                // attempted.
                try
                {
                    await _unitOfWork.Equipment.AddAsync(newEquipment);
                    await _unitOfWork.CompleteAsync();
                    result.SuccessCount++;
                }
                catch (Exception ex) when (ex.InnerException?.Message.Contains("duplicate key") == true)
                {
                    // Equipment number already exists in database, skip it
                    result.Warnings.Add($"Row {insertRowNumber}: Skipping duplicate equipment number {newEquipment.EquipmentNumber} (already exists in database).");
                    result.ErrorCount++;
                    _logger.LogWarning("Duplicate equipment number {EquipmentNumber} detected during insert at row {RowNumber}", newEquipment.EquipmentNumber, insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {insertRowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error inserting equipment at row {RowNumber}", insertRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            // Batch update all records at once
            foreach (var (updateRowNumber, equipment, equipmentName) in equipmentToUpdate)
            {
                try
                {
                    await _unitOfWork.Equipment.UpdateAsync(equipment);
                    await _unitOfWork.CompleteAsync();
                    result.WarningCount++;
                    result.Warnings.Add($"Row {updateRowNumber}: Updated existing equipment {equipmentName}.");
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {updateRowNumber}: Database error during update - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error updating equipment at row {RowNumber}", updateRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Import completed: {SuccessCount} succeeded, {ErrorCount} failed", result.SuccessCount, result.ErrorCount);

            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing equipment");
        }

        return result;
    }

    /// <summary>
    /// Imports maintenance records as inserts only: each row needs EquipmentName, MaintenanceType
    /// and Description, and the equipment must already exist by name. Status and priority are
    /// parsed from their enums with defaults, and TotalCost is derived when missing. Preparation
    /// and saving are separate loops as in the other queued imports.
    /// </summary>
    public async Task<CsvImportResultDto> ImportMaintenanceAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<MaintenanceImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} maintenance records for company {CompanyId}", records.Count, companyId);

            // Get all existing equipment once (case-insensitive matching)
            var allEquipment = await _unitOfWork.Equipment.GetAllAsync();
            // All equipment is loaded and keyed by upper-cased name with an ignore-case comparer;
            // repeated names make ToDictionary throw and end the run in the fatal branch.
            var equipmentDict = allEquipment
                .Where(e => !string.IsNullOrEmpty(e.EquipmentName))
                .ToDictionary(e => e.EquipmentName.ToUpper(), e => e, StringComparer.OrdinalIgnoreCase);

            // Separate into inserts (maintenance records cannot be updated via import, they are historical)
            var maintenanceToInsert = new List<(int RowNumber, MaintenanceRecord MaintenanceRecord)>();

            // Validate and prepare data on main thread (no DB operations inside loop)
            foreach (var record in records)
            {
                rowNumber++;

                try
                {
                    // Validate
                    if (string.IsNullOrWhiteSpace(record.EquipmentName))
                    {
                        result.Errors.Add($"Row {rowNumber}: EquipmentName is required.");
                        result.ErrorCount++;
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(record.MaintenanceType))
                    {
                        result.Errors.Add($"Row {rowNumber}: MaintenanceType is required.");
                        result.ErrorCount++;
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(record.Description))
                    {
                        result.Errors.Add($"Row {rowNumber}: Description is required.");
                        result.ErrorCount++;
                        continue;
                    }

                    // Find equipment
                    if (!equipmentDict.TryGetValue(record.EquipmentName.ToUpper(), out var equipment))
                    {
                        // Equipment is matched by name ignoring case; an unmatched name drops the
                        // row and counts in ErrorCount.
                        result.Errors.Add($"Row {rowNumber}: Equipment with name '{record.EquipmentName}' not found.");
                        result.ErrorCount++;
                        continue;
                    }

                    // Get maintenance status
                    MaintenanceStatus status = MaintenanceStatus.Scheduled;
                    // This test uses IsNullOrEmpty, so a cell of spaces reaches the parse;
                    // removing the spaces leaves an empty string, which fails to parse, and the
                    // row gets a warning and Scheduled.
                    if (!string.IsNullOrEmpty(record.Status))
                    {
                        if (!Enum.TryParse<MaintenanceStatus>(record.Status.Replace(" ", ""), true, out status))
                        {
                            result.Warnings.Add($"Row {rowNumber}: Maintenance status '{record.Status}' not recognized. Using 'Scheduled' as default.");
                            status = MaintenanceStatus.Scheduled;
                        }
                    }

                    // Get maintenance priority
                    MaintenancePriority priority = MaintenancePriority.Normal;
                    if (!string.IsNullOrEmpty(record.Priority))
                    {
                        if (!Enum.TryParse<MaintenancePriority>(record.Priority.Replace(" ", ""), true, out priority))
                        {
                            result.Warnings.Add($"Row {rowNumber}: Maintenance priority '{record.Priority}' not recognized. Using 'Normal' as default.");
                            priority = MaintenancePriority.Normal;
                        }
                    }

                    // Calculate total cost (auto-calculate if not provided)
                    var laborCost = record.LaborCost ?? 0;
                    var partsCost = record.PartsCost ?? 0;
                    // Example: LaborCost 150 and PartsCost 75 with an empty TotalCost give 225. A
                    // TotalCost given in the file is kept even if it differs from the sum, and
                    // empty labor or parts cells count as 0.
                    var totalCost = record.TotalCost ?? (laborCost + partsCost);

                    var newMaintenance = new MaintenanceRecord
                    {
                        CompanyId = companyId,
                        EquipmentId = equipment.Id,
                        MaintenanceType = record.MaintenanceType.Trim(),
                        Status = status,
                        Priority = priority,
                        ScheduledDate = record.ScheduledDate,
                        CompletedDate = record.CompletedDate,
                        Description = record.Description.Trim(),
                        WorkPerformed = record.WorkPerformed?.Trim(),
                        LaborCost = laborCost,
                        PartsCost = partsCost,
                        TotalCost = totalCost,
                        Notes = record.Notes?.Trim(),
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    maintenanceToInsert.Add((rowNumber, newMaintenance));
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {rowNumber}: {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogWarning(ex, "Error processing maintenance record at row {RowNumber}", rowNumber);
                }
            }

            // Process inserts
            foreach (var (maintenanceRowNumber, maintenance) in maintenanceToInsert)
            {
                try
                {
                    // There is no duplicate check, so importing the same file twice adds each
                    // record twice.
                    await _unitOfWork.MaintenanceRecords.AddAsync(maintenance);
                    await _unitOfWork.CompleteAsync();
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {maintenanceRowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error saving maintenance record at row {RowNumber}", maintenanceRowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Import completed: {SuccessCount} succeeded, {ErrorCount} failed", result.SuccessCount, result.ErrorCount);

            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing maintenance records");
        }

        return result;
    }

    /// <summary>
    /// One sample vendor row for VendorImportDto, written the same way as the other templates.
    /// </summary>
    public byte[] GenerateVendorTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        csv.WriteHeader<VendorImportDto>();
        csv.NextRecord();

        csv.WriteRecord(new VendorImportDto
        {
            CompanyName = "Acme Powder Supply Co.",
            ContactName = "Jane Smith",
            Email = "jane@acmepowder.com",
            Phone = "555-9000",
            Address = "456 Industrial Blvd",
            City = "Chicago",
            State = "IL",
            ZipCode = "60601",
            Country = "USA",
            Website = "https://www.acmepowder.com",
            AccountNumber = "ACC-001",
            TaxId = "98-7654321",
            PaymentTerms = "Net 30",
            CreditLimit = 10000,
            IsPreferred = true,
            IsActive = true,
            Notes = "Primary powder supplier"
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Imports vendors in a single loop that saves each row as soon as it is prepared. The row's
    /// CompanyName, with stray quotes removed, trimmed and upper-cased invariantly, selects an
    /// existing vendor to update or a new one is created; blank names are rejected. Apart from
    /// CompanyName and ContactName, text cells are stored exactly as read, untrimmed.
    /// </summary>
    public async Task<CsvImportResultDto> ImportVendorsAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<VendorImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} vendors for company {CompanyId}", records.Count, companyId);

            var existingVendors = await _unitOfWork.Vendors.GetAllAsync();
            // All vendors are loaded; grouping keeps the first vendor when several share a name
            // after trimming and upper-casing, so a duplicated name in stored data does not throw.
            var vendorDict = existingVendors
                .Where(v => !string.IsNullOrEmpty(v.CompanyName))
                .GroupBy(v => v.CompanyName.Trim().ToUpperInvariant())
                .ToDictionary(g => g.Key, g => g.First());

            foreach (var record in records)
            {
                rowNumber++;

                try
                {
                    // CsvHelper already removes standard CSV quoting, so StripQuotes only acts on
                    // quotes that are part of the value. Example: a field written as """X""" is
                    // read as "X" with its quotes, and StripQuotes turns that into X.
                    var cleanCompanyName = StripQuotes(record.CompanyName);
                    if (string.IsNullOrWhiteSpace(cleanCompanyName))
                    {
                        result.Errors.Add($"Row {rowNumber}: CompanyName is required.");
                        result.ErrorCount++;
                        continue;
                    }

                    // The same key serves the lookup and the insert that joins vendorDict below.
                    var key = cleanCompanyName.ToUpperInvariant();
                    // One timestamp per row, so a new vendor's CreatedAt and UpdatedAt are equal.
                    var now = DateTime.UtcNow;

                    if (vendorDict.TryGetValue(key, out var existing))
                    {
                        // On update, empty cells keep stored values; ContactName is stripped of
                        // stray quotes like the company name.
                        existing.ContactName = StripQuotes(record.ContactName) ?? existing.ContactName;
                        existing.Email = record.Email ?? existing.Email;
                        existing.Phone = record.Phone ?? existing.Phone;
                        existing.Address = record.Address ?? existing.Address;
                        existing.City = record.City ?? existing.City;
                        existing.State = record.State ?? existing.State;
                        existing.ZipCode = record.ZipCode ?? existing.ZipCode;
                        existing.Country = record.Country ?? existing.Country;
                        existing.Website = record.Website ?? existing.Website;
                        existing.AccountNumber = record.AccountNumber ?? existing.AccountNumber;
                        existing.TaxId = record.TaxId ?? existing.TaxId;
                        existing.PaymentTerms = record.PaymentTerms ?? existing.PaymentTerms;
                        // Nullable columns change the stored value only when present. Text fields
                        // use ??, and an empty cell is read as null, so it keeps the stored value.
                        if (record.CreditLimit.HasValue) existing.CreditLimit = record.CreditLimit;
                        if (record.IsPreferred.HasValue) existing.IsPreferred = record.IsPreferred.Value;
                        if (record.IsActive.HasValue) existing.IsActive = record.IsActive.Value;
                        existing.Notes = record.Notes ?? existing.Notes;
                        existing.UpdatedAt = now;

                        // The matched vendor was loaded by the unit of work, but a failed row clears
                        // the tracker, so it is marked for update before saving.
                        await _unitOfWork.Vendors.UpdateAsync(existing);
                        await _unitOfWork.CompleteAsync();
                        // Updates are reported in Warnings; unlike the queued imports,
                        // WarningCount is not raised here.
                        result.Warnings.Add($"Row {rowNumber}: Updated existing vendor '{cleanCompanyName}'.");
                        result.SuccessCount++;
                        continue;
                    }

                    // A new vendor joins vendorDict, so a name repeated in the same file updates it.
                    var newVendor = new Vendor
                    {
                        CompanyId = companyId,
                        CompanyName = cleanCompanyName,
                        ContactName = StripQuotes(record.ContactName),
                        Email = record.Email,
                        Phone = record.Phone,
                        Address = record.Address,
                        City = record.City,
                        State = record.State,
                        ZipCode = record.ZipCode,
                        Country = record.Country ?? "USA",
                        Website = record.Website,
                        AccountNumber = record.AccountNumber,
                        TaxId = record.TaxId,
                        PaymentTerms = record.PaymentTerms,
                        CreditLimit = record.CreditLimit,
                        IsPreferred = record.IsPreferred ?? false,
                        IsActive = record.IsActive ?? true,
                        Notes = record.Notes,
                        CreatedAt = now,
                        UpdatedAt = now
                    };

                    await _unitOfWork.Vendors.AddAsync(newVendor);
                    await _unitOfWork.CompleteAsync();
                    vendorDict[key] = newVendor;
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    // The tracker is cleared so the entity that failed to save is not sent again
                    // with the next row's save.
                    result.Errors.Add($"Row {rowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error saving vendor at row {RowNumber}", rowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Vendor import completed: {SuccessCount} succeeded, {ErrorCount} failed",
                result.SuccessCount, result.ErrorCount);
            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing vendors");
        }

        return result;
    }

    /// <summary>
    /// Two sample shop worker rows; the Role values are enum names the import parses.
    /// </summary>
    public byte[] GenerateShopWorkerTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<ShopWorkerImportDto>();
        csv.NextRecord();

        // Write sample records
        csv.WriteRecord(new ShopWorkerImportDto
        {
            Name = "John Doe",
            Role = "Coater",
            Phone = "555-1234",
            Email = "johndoe@example.com",
            IsActive = true,
            Notes = "Experienced powder coater"
        });
        csv.NextRecord();

        // An empty Notes string is written as an empty cell. On import that cell is read as null
        // and keeps an existing worker's notes.
        csv.WriteRecord(new ShopWorkerImportDto
        {
            Name = "Jane Smith",
            Role = "Sandblaster",
            Phone = "555-5678",
            Email = "janesmith@example.com",
            IsActive = true,
            Notes = ""
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Imports shop workers one row at a time, saving each row as it goes. The trimmed, upper-cased
    /// Name selects an existing worker to update; otherwise a new worker is added. Role is parsed
    /// into ShopWorkerRole with GeneralLabor as the fallback.
    /// </summary>
    public async Task<CsvImportResultDto> ImportShopWorkersAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<ShopWorkerImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} shop workers for company {CompanyId}", records.Count, companyId);

            // Get all existing shop workers once at the start (performance optimization)
            var existingWorkers = await _unitOfWork.ShopWorkers.GetAllAsync();
            // Grouping keeps the first worker when stored names repeat after trimming and
            // upper-casing, so duplicates in stored data do not throw.
            var workerDict = existingWorkers
                .Where(w => !string.IsNullOrEmpty(w.Name))
                .GroupBy(w => w.Name.Trim().ToUpperInvariant())
                .ToDictionary(g => g.Key, g => g.First());

            foreach (var record in records)
            {
                rowNumber++;

                try
                {
                    // Validate required fields
                    if (string.IsNullOrWhiteSpace(record.Name))
                    {
                        result.Errors.Add($"Row {rowNumber}: Name is required.");
                        result.ErrorCount++;
                        continue;
                    }

                    // Parse ShopWorkerRole enum
                    ShopWorkerRole role = ShopWorkerRole.GeneralLabor; // default
                    // Spaces are removed before parsing, so 'Quality Control' matches
                    // QualityControl. A blank cell or an unknown value gives GeneralLabor, and
                    // because Role is assigned on every update, a blank Role cell resets an
                    // existing worker's role.
                    if (!string.IsNullOrEmpty(record.Role))
                    {
                        if (!Enum.TryParse<ShopWorkerRole>(record.Role.Replace(" ", ""), ignoreCase: true, out role))
                        {
                            result.Warnings.Add($"Row {rowNumber}: Role '{record.Role}' not recognized. Valid values: GeneralLabor, Sandblaster, Coater, Masker, QualityControl, OvenOperator, Supervisor, Maintenance. Using 'GeneralLabor'.");
                            role = ShopWorkerRole.GeneralLabor;
                        }
                    }

                    // Same normalization as the dictionary keys. New workers are not added to
                    // workerDict, so the same new name on two rows creates two workers.
                    var workerName = record.Name.Trim().ToUpperInvariant();
                    var now = DateTime.UtcNow;

                    if (workerDict.TryGetValue(workerName, out var existingWorker))
                    {
                        // Update existing shop worker
                        existingWorker.Role = role;
                        // Phone, Email and Notes keep stored values when empty and are otherwise
                        // stored untrimmed; IsActive changes only when given.
                        existingWorker.Phone = record.Phone ?? existingWorker.Phone;
                        existingWorker.Email = record.Email ?? existingWorker.Email;
                        if (record.IsActive.HasValue) existingWorker.IsActive = record.IsActive.Value;
                        existingWorker.Notes = record.Notes ?? existingWorker.Notes;
                        existingWorker.UpdatedAt = now;

                        // The matched worker is already loaded, but a failed row clears the
                        // tracker, so it is marked for update before saving.
                        await _unitOfWork.ShopWorkers.UpdateAsync(existingWorker);
                        await _unitOfWork.CompleteAsync();
                        result.Warnings.Add($"Row {rowNumber}: Updated existing shop worker '{record.Name}'.");
                        result.SuccessCount++;
                    }
                    else
                    {
                        // Create new shop worker
                        var worker = new ShopWorker
                        {
                            CompanyId = companyId,
                            Name = record.Name.Trim(),
                            Role = role,
                            Phone = record.Phone,
                            Email = record.Email,
                            IsActive = record.IsActive ?? true,
                            Notes = record.Notes,
                            CreatedAt = now,
                            UpdatedAt = now
                        };

                        await _unitOfWork.ShopWorkers.AddAsync(worker);
                        await _unitOfWork.CompleteAsync();
                        result.SuccessCount++;
                    }
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {rowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error saving shop worker at row {RowNumber}", rowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Shop worker import completed: {SuccessCount} succeeded, {ErrorCount} failed",
                result.SuccessCount, result.ErrorCount);
            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing shop workers");
        }

        return result;
    }

    /// <summary>
    /// Three sample prep service rows with DisplayOrder 10, 20 and 30.
    /// </summary>
    public byte[] GeneratePrepServiceTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        // Write header
        csv.WriteHeader<PrepServiceImportDto>();
        csv.NextRecord();

        // Write sample records
        csv.WriteRecord(new PrepServiceImportDto
        {
            ServiceName = "Sandblasting",
            Description = "Abrasive blasting to remove rust, paint, and scale",
            DisplayOrder = 10,
            IsActive = true
        });
        csv.NextRecord();

        csv.WriteRecord(new PrepServiceImportDto
        {
            ServiceName = "Chemical Stripping",
            Description = "Chemical process to remove existing coatings",
            DisplayOrder = 20,
            IsActive = true
        });
        csv.NextRecord();

        csv.WriteRecord(new PrepServiceImportDto
        {
            ServiceName = "Hand Sanding",
            Description = "Manual sanding for surface preparation",
            DisplayOrder = 30,
            IsActive = true
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Imports prep services one row at a time on the shop worker pattern: the trimmed, upper-cased
    /// ServiceName selects a service to update, otherwise a new one is saved.
    /// </summary>
    public async Task<CsvImportResultDto> ImportPrepServicesAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<PrepServiceImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} prep services for company {CompanyId}", records.Count, companyId);

            // Get all existing prep services once at the start (performance optimization)
            var existingServices = await _unitOfWork.PrepServices.GetAllAsync();
            var serviceDict = existingServices
                .Where(s => !string.IsNullOrEmpty(s.ServiceName))
                .GroupBy(s => s.ServiceName.Trim().ToUpperInvariant())
                .ToDictionary(g => g.Key, g => g.First());

            foreach (var record in records)
            {
                rowNumber++;

                try
                {
                    // Validate required fields
                    if (string.IsNullOrWhiteSpace(record.ServiceName))
                    {
                        result.Errors.Add($"Row {rowNumber}: ServiceName is required.");
                        result.ErrorCount++;
                        continue;
                    }

                    // New services are not added to serviceDict, so a new name repeated in the
                    // file is inserted twice.
                    var serviceName = record.ServiceName.Trim().ToUpperInvariant();
                    var now = DateTime.UtcNow;

                    if (serviceDict.TryGetValue(serviceName, out var existingService))
                    {
                        // Update existing prep service
                        existingService.Description = record.Description ?? existingService.Description;
                        // DisplayOrder and IsActive change only when supplied. Description keeps
                        // the stored value when the cell is empty, which is read as null.
                        if (record.DisplayOrder.HasValue) existingService.DisplayOrder = record.DisplayOrder.Value;
                        if (record.IsActive.HasValue) existingService.IsActive = record.IsActive.Value;
                        existingService.UpdatedAt = now;

                        // A failed row clears the tracker, so the loaded service is marked for
                        // update before saving.
                        await _unitOfWork.PrepServices.UpdateAsync(existingService);
                        await _unitOfWork.CompleteAsync();
                        result.Warnings.Add($"Row {rowNumber}: Updated existing prep service '{record.ServiceName}'.");
                        result.SuccessCount++;
                    }
                    else
                    {
                        // Create new prep service
                        var service = new PrepService
                        {
                            CompanyId = companyId,
                            ServiceName = record.ServiceName.Trim(),
                            Description = record.Description,
                            DisplayOrder = record.DisplayOrder ?? 0,
                            IsActive = record.IsActive ?? true,
                            CreatedAt = now,
                            UpdatedAt = now
                        };

                        // A new service gets DisplayOrder 0 and is active when those cells are
                        // empty; Description is stored as read.
                        await _unitOfWork.PrepServices.AddAsync(service);
                        await _unitOfWork.CompleteAsync();
                        result.SuccessCount++;
                    }
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {rowNumber}: Database error - {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogError(ex, "Error saving prep service at row {RowNumber}", rowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            _logger.LogInformation("Prep service import completed: {SuccessCount} succeeded, {ErrorCount} failed",
                result.SuccessCount, result.ErrorCount);
            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing prep services");
        }

        return result;
    }

    /// <summary>
    /// Turns a slash-separated path into the id of its last category, walking from the root: each
    /// segment is looked up by name under the previous segment's id (null for the root) and created
    /// and saved when missing. Every partial path it resolves is cached under the trimmed segments
    /// joined by '/'. Example: 'Automotive/Wheels' finds or creates Automotive with no parent,
    /// caches it under 'Automotive', then finds or creates Wheels under it and caches
    /// 'Automotive/Wheels'.
    /// </summary>
    private async Task<int> ResolveOrCreateCategoryAsync(string categoryPath, int companyId, Dictionary<string, int> cache)
    {
        // Check cache first
        if (cache.TryGetValue(categoryPath, out var cachedId))
        {
            return cachedId;
        }

        // Split path
        var parts = categoryPath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Splitting drops empty pieces, so 'A//B/' gives A and B. A path made only of slashes
        // gives no pieces; parentId then stays null and the final .Value throws, which the catalog
        // import, having no per-row catch, reports as a fatal error.
        int? parentId = null;
        string currentPath = "";

        for (int i = 0; i < parts.Length; i++)
        {
            var categoryName = parts[i].Trim();
            // Builds the cache key from trimmed segments: ' Automotive / Wheels ' yields
            // 'Automotive' and then 'Automotive/Wheels'. The whole-path check at the top therefore
            // hits only when the raw text already equals such a key; otherwise the segment checks
            // here do the work.
            currentPath = i == 0 ? categoryName : $"{currentPath}/{categoryName}";

            if (cache.TryGetValue(currentPath, out var cachedCategoryId))
            {
                parentId = cachedCategoryId;
                continue;
            }

            // Find or create category
            var findResults = await _unitOfWork.CatalogCategories.FindAsync(c =>
                c.Name == categoryName && c.ParentCategoryId == parentId);
            // The query matches Name and ParentCategoryId only, and the first match is used if
            // several exist.
            var category = findResults.FirstOrDefault();

            if (category == null)
            {
                category = new CatalogCategory
                {
                    CompanyId = companyId,
                    Name = categoryName,
                    ParentCategoryId = parentId,
                    IsActive = true,
                    DisplayOrder = 0,
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };
                await _unitOfWork.CatalogCategories.AddAsync(category);
                // Saved at once so category.Id is set before it becomes the parent of the next
                // segment.
                await _unitOfWork.CompleteAsync();

                _logger.LogInformation("Created new category: {CategoryName} (parent: {ParentId})", categoryName, parentId);
            }

            // Each prefix is cached, so a later path sharing a prefix, such as 'Automotive/Trim',
            // reuses the Automotive id without a query.
            cache[currentPath] = category.Id;
            parentId = category.Id;
        }

        // The last segment's id; for a path with at least one non-empty segment this holds a
        // value.
        return parentId!.Value;
    }

    /// <summary>
    /// One sample expense. ExpenseNumber and JobNumber are empty: an empty ExpenseNumber makes the
    /// import generate one, and an empty JobNumber leaves the expense without a job. The two
    /// account numbers must exist in the chart of accounts for the row to import.
    /// </summary>
    public byte[] GenerateExpenseTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, new CsvConfiguration(CultureInfo.InvariantCulture));

        csv.WriteHeader<ExpenseImportDto>();
        csv.NextRecord();

        csv.WriteRecord(new ExpenseImportDto
        {
            ExpenseNumber = "",
            Date = DateTime.Today,
            VendorName = "Acme Powder Supply Co.",
            ExpenseAccountNumber = "6200",
            PaymentAccountNumber = "1000",
            JobNumber = "",
            PaymentMethod = "Check",
            Amount = 250.00m,
            Memo = "Monthly powder order"
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Imports expenses one row at a time, saving each row as it goes. Both account numbers must
    /// resolve against the chart of accounts; vendor and job are optional links that only warn when
    /// unknown; PaymentMethod falls back to Cash. ExpenseNumber is taken from the file when it is
    /// new, or generated per month of the expense date.
    /// </summary>
    public async Task<CsvImportResultDto> ImportExpensesAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();
        int rowNumber = 0;

        try
        {
            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<ExpenseImportDto>().ToList();
            result.TotalRows = records.Count;

            _logger.LogInformation("Starting import of {Count} expenses for company {CompanyId}", records.Count, companyId);

            // Load reference data for resolving references
            var allAccounts = await _unitOfWork.Accounts.GetAllAsync();
            // Accounts are indexed by trimmed number, ignoring case; grouping keeps the first of
            // any repeated number.
            var accountByNumber = allAccounts
                .Where(a => !string.IsNullOrEmpty(a.AccountNumber))
                .GroupBy(a => a.AccountNumber.Trim())
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            var allVendors = await _unitOfWork.Vendors.GetAllAsync();
            var vendorByName = allVendors
                .Where(v => !string.IsNullOrEmpty(v.CompanyName))
                .GroupBy(v => v.CompanyName.Trim())
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            var allJobs = await _unitOfWork.Jobs.GetAllAsync();
            // Unlike the account and vendor maps, jobs are not grouped, so two jobs with the same
            // number ignoring case make ToDictionary throw and end the run in the fatal branch.
            var jobByNumber = allJobs
                .Where(j => !string.IsNullOrEmpty(j.JobNumber))
                .ToDictionary(j => j.JobNumber.Trim(), j => j, StringComparer.OrdinalIgnoreCase);

            var existingExpenses = await _unitOfWork.Expenses.GetAllAsync();
            // Holds every loaded expense number, not only those under one prefix; it serves both
            // the duplicate check and numbering, and grows as rows are added.
            var existingExpenseNumbers = new HashSet<string>(
                existingExpenses
                    .Where(e => !string.IsNullOrEmpty(e.ExpenseNumber))
                    .Select(e => e.ExpenseNumber.ToUpperInvariant()),
                StringComparer.OrdinalIgnoreCase
            );

            // Track expense numbers assigned in this batch (for generation)
            var batchNumbers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var record in records)
            {
                rowNumber++;
                try
                {
                    // Resolve ExpenseAccountId (required)
                    var expenseAccountNumber = StripQuotes(record.ExpenseAccountNumber)?.Trim() ?? "";
                    if (string.IsNullOrWhiteSpace(expenseAccountNumber))
                    {
                        result.Errors.Add($"Row {rowNumber}: ExpenseAccountNumber is required.");
                        result.ErrorCount++;
                        continue;
                    }
                    // Cleaned account numbers are matched ignoring case; an unknown number rejects
                    // the row with an error.
                    if (!accountByNumber.TryGetValue(expenseAccountNumber, out var expenseAccount))
                    {
                        result.Errors.Add($"Row {rowNumber}: Account number '{expenseAccountNumber}' not found in Chart of Accounts.");
                        result.ErrorCount++;
                        continue;
                    }

                    // Resolve PaymentAccountId (required)
                    var paymentAccountNumber = StripQuotes(record.PaymentAccountNumber)?.Trim() ?? "";
                    if (string.IsNullOrWhiteSpace(paymentAccountNumber))
                    {
                        result.Errors.Add($"Row {rowNumber}: PaymentAccountNumber is required.");
                        result.ErrorCount++;
                        continue;
                    }
                    // The payment account comes from the same map, so any account number in the
                    // chart is accepted here.
                    if (!accountByNumber.TryGetValue(paymentAccountNumber, out var paymentAccount))
                    {
                        result.Errors.Add($"Row {rowNumber}: Payment account number '{paymentAccountNumber}' not found in Chart of Accounts.");
                        result.ErrorCount++;
                        continue;
                    }

                    // Resolve VendorId (optional — soft lookup)
                    int? vendorId = null;
                    var cleanVendorName = StripQuotes(record.VendorName)?.Trim();
                    // StripQuotes returns null for null, so an absent vendor cell skips the
                    // lookup.
                    if (!string.IsNullOrEmpty(cleanVendorName))
                    {
                        if (vendorByName.TryGetValue(cleanVendorName, out var vendor))
                        {
                            vendorId = vendor.Id;
                        }
                        else
                        {
                            result.Warnings.Add($"Row {rowNumber}: Vendor '{cleanVendorName}' not found — expense will be saved without a vendor link.");
                        }
                    }

                    // Resolve JobId (optional — soft lookup)
                    int? jobId = null;
                    var cleanJobNumber = StripQuotes(record.JobNumber)?.Trim();
                    if (!string.IsNullOrEmpty(cleanJobNumber))
                    {
                        if (jobByNumber.TryGetValue(cleanJobNumber, out var job))
                        {
                            jobId = job.Id;
                        }
                        else
                        {
                            result.Warnings.Add($"Row {rowNumber}: Job '{cleanJobNumber}' not found — expense will be saved without a job link.");
                        }
                    }

                    // Resolve PaymentMethod enum
                    if (!Enum.TryParse<PaymentMethod>(record.PaymentMethod?.Trim(), true, out var paymentMethod))
                    {
                        // Enum.TryParse returns false for null, so an empty PaymentMethod cell
                        // also warns and becomes Cash. Numeric text parses, as it does for any
                        // enum.
                        result.Warnings.Add($"Row {rowNumber}: Unknown PaymentMethod '{record.PaymentMethod}'. Defaulting to Cash.");
                        paymentMethod = PaymentMethod.Cash;
                    }

                    // Determine expense number
                    var cleanExpenseNumber = StripQuotes(record.ExpenseNumber)?.Trim();
                    string expenseNumber;

                    // A number given in the file that already exists in the database or earlier in
                    // this file skips the row and counts in SkippedCount, not ErrorCount.
                    if (!string.IsNullOrEmpty(cleanExpenseNumber))
                    {
                        // Check for duplicates in DB and within this batch
                        if (existingExpenseNumbers.Contains(cleanExpenseNumber) || batchNumbers.Contains(cleanExpenseNumber))
                        {
                            result.Warnings.Add($"Row {rowNumber}: Expense number '{cleanExpenseNumber}' already exists. Skipping.");
                            result.SkippedCount++;
                            continue;
                        }
                        expenseNumber = cleanExpenseNumber;
                    }
                    else
                    {
                        // Auto-generate EXP-YYMM-NNNN
                        var prefix = $"EXP-{record.Date:yyMM}-";
                        // The prefix comes from the expense's own Date, not today, so back-dated
                        // rows continue their month's sequence. Example: if that prefix already
                        // has suffixes 0004 and 0009, the highest is 9 and the new number ends in
                        // 0010; a suffix that is not a number counts as 0, and no match at all
                        // gives 0001.
                        var maxDb = existingExpenseNumbers
                            .Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                            .Select(n => { int.TryParse(n[prefix.Length..], out var seq); return seq; })
                            .DefaultIfEmpty(0)
                            .Max();
                        var maxBatch = batchNumbers
                            .Where(n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                            .Select(n => { int.TryParse(n[prefix.Length..], out var seq); return seq; })
                            .DefaultIfEmpty(0)
                            .Max();
                        // D4 pads to four digits; past 9999 the number grows to five digits.
                        expenseNumber = $"{prefix}{Math.Max(maxDb, maxBatch) + 1:D4}";
                    }

                    // Both sets take the number before the save, so a failed save still reserves
                    // it and the next generated number moves past it.
                    batchNumbers.Add(expenseNumber);
                    existingExpenseNumbers.Add(expenseNumber);

                    // Amount and Date are used as read; Memo is stripped of stray quotes.
                    var expense = new Expense
                    {
                        CompanyId = companyId,
                        ExpenseNumber = expenseNumber,
                        Date = record.Date,
                        VendorId = vendorId,
                        ExpenseAccountId = expenseAccount.Id,
                        PaymentAccountId = paymentAccount.Id,
                        JobId = jobId,
                        PaymentMethod = paymentMethod,
                        Amount = record.Amount,
                        Memo = StripQuotes(record.Memo),
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    await _unitOfWork.Expenses.AddAsync(expense);
                    await _unitOfWork.CompleteAsync();
                    result.SuccessCount++;
                }
                catch (Exception ex)
                {
                    result.Errors.Add($"Row {rowNumber}: {ex.Message}");
                    result.ErrorCount++;
                    _logger.LogWarning(ex, "Error processing expense at row {RowNumber}", rowNumber);
                    _unitOfWork.ClearChangeTracker();
                }
            }

            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            // This path sets ErrorCount but leaves Success untouched, so it stays false.
            result.Errors.Add($"Fatal error: {ex.Message}");
            result.ErrorCount++;
            _logger.LogError(ex, "Fatal error importing expenses for company {CompanyId}", companyId);
        }

        return result;
    }

    /// <summary>
    /// Two sample account rows. This writer is built from the culture directly rather than from a
    /// CsvConfiguration, which gives the same invariant formatting. The first row's null
    /// OpeningBalanceDate is written as an empty cell; the second row leaves OpeningBalance and
    /// OpeningBalanceDate at the DTO's defaults.
    /// </summary>
    public byte[] GenerateChartOfAccountsTemplate()
    {
        using var memoryStream = new MemoryStream();
        using var streamWriter = new StreamWriter(memoryStream);
        using var csv = new CsvWriter(streamWriter, CultureInfo.InvariantCulture);

        csv.WriteHeader<ChartOfAccountsImportDto>();
        csv.NextRecord();

        csv.WriteRecord(new ChartOfAccountsImportDto
        {
            AccountNumber = "1010",
            Name = "Checking Account",
            AccountType = "Asset",
            AccountSubType = "Checking",
            Description = "Primary operating checking account",
            OpeningBalance = 0,
            OpeningBalanceDate = null,
            IsActive = true
        });
        csv.NextRecord();

        csv.WriteRecord(new ChartOfAccountsImportDto
        {
            AccountNumber = "4010",
            Name = "Coating Revenue",
            AccountType = "Revenue",
            AccountSubType = "ServiceRevenue",
            Description = "Revenue from powder coating services",
            IsActive = true
        });
        csv.NextRecord();

        streamWriter.Flush();
        return memoryStream.ToArray();
    }

    /// <summary>
    /// Imports accounts by number: a stored account with the same trimmed, upper-cased number is
    /// updated unless it is a system account, and any other number is added. AccountType and
    /// AccountSubType must parse or the row is rejected. Unlike the other imports, rows are only
    /// staged in the loop and everything is saved by the single CompleteAsync after it.
    /// </summary>
    public async Task<CsvImportResultDto> ImportChartOfAccountsAsync(Stream csvStream, int companyId)
    {
        var result = new CsvImportResultDto();

        // The account snapshot is taken before the file is read. Accounts added earlier in the
        // same file join it, so a repeated number in the file updates the queued account.
        try
        {
            // Accounts are loaded before the file is read. Every row then checks against the same
            // snapshot, to which accounts added by earlier rows of this file are joined.
            var existingAccounts = await _unitOfWork.Accounts.GetAllAsync();
            var accountDict = existingAccounts
                .Where(a => !string.IsNullOrEmpty(a.AccountNumber))
                .GroupBy(a => a.AccountNumber.Trim().ToUpper())
                .ToDictionary(g => g.Key, g => g.First());

            using var reader = new StreamReader(csvStream);
            using var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HeaderValidated = null,
                MissingFieldFound = null
            });
            csv.Context.TypeConverterOptionsCache.GetOptions<string>().NullValues.Add(string.Empty);

            var records = csv.GetRecords<ChartOfAccountsImportDto>().ToList();
            result.TotalRows = records.Count;
            int rowNumber = 1;

            foreach (var record in records)
            {
                rowNumber++;
                try
                {
                    // Both required text fields are stripped of stray quotes and trimmed before
                    // validation, so a cell holding only a pair of quotes counts as blank.
                    var accountNumber = StripQuotes(record.AccountNumber)?.Trim();
                    var name = StripQuotes(record.Name)?.Trim();
                    if (string.IsNullOrWhiteSpace(accountNumber))
                    {
                        result.Errors.Add($"Row {rowNumber}: AccountNumber is required.");
                        result.ErrorCount++;
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        result.Errors.Add($"Row {rowNumber}: Name is required.");
                        result.ErrorCount++;
                        continue;
                    }

                    // Parsing ignores case and trims the cell; an empty cell fails because
                    // TryParse returns false for null, and the error lists every valid name.
                    if (!Enum.TryParse<AccountType>(record.AccountType?.Trim(), true, out var accountType))
                    {
                        result.Errors.Add($"Row {rowNumber}: Unknown AccountType '{record.AccountType}'. Valid values: {string.Join(", ", Enum.GetNames<AccountType>())}");
                        result.ErrorCount++;
                        continue;
                    }

                    if (!Enum.TryParse<AccountSubType>(record.AccountSubType?.Trim(), true, out var accountSubType))
                    {
                        result.Errors.Add($"Row {rowNumber}: Unknown AccountSubType '{record.AccountSubType}'. Valid values: {string.Join(", ", Enum.GetNames<AccountSubType>())}");
                        result.ErrorCount++;
                        continue;
                    }

                    DateTime? openingBalanceDate = null;
                    // The date is read in InvariantCulture, like the rest of the file. A value
                    // that does not parse is silently dropped, so on update the stored
                    // OpeningBalanceDate is kept.
                    if (!string.IsNullOrWhiteSpace(record.OpeningBalanceDate) &&
                        DateTime.TryParse(record.OpeningBalanceDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedDate))
                    {
                        openingBalanceDate = parsedDate;
                    }

                    var key = accountNumber.ToUpper();
                    // Keys match the snapshot's trimmed, upper-cased numbers; accounts added
                    // earlier in this file were stored under the same key.
                    if (accountDict.TryGetValue(key, out var existing))
                    {
                        // Guard: never overwrite system accounts
                        if (existing.IsSystem)
                        {
                            // System accounts are skipped with a warning and SkippedCount, leaving
                            // them as stored.
                            result.Warnings.Add($"Row {rowNumber}: Account '{accountNumber}' is a system account and cannot be modified. Skipping.");
                            result.SkippedCount++;
                            continue;
                        }

                        // Update all fields except AccountNumber (identity) and IsSystem
                        existing.Name = name;
                        existing.AccountType = accountType;
                        existing.AccountSubType = accountSubType;
                        // Description is overwritten as read, so an empty cell clears it; Name,
                        // type and subtype take the row's values on every update.
                        existing.Description = StripQuotes(record.Description);
                        if (record.OpeningBalance.HasValue)
                            existing.OpeningBalance = record.OpeningBalance.Value;
                        if (openingBalanceDate.HasValue)
                            existing.OpeningBalanceDate = openingBalanceDate;
                        if (record.IsActive.HasValue)
                            existing.IsActive = record.IsActive.Value;
                        existing.UpdatedAt = DateTime.UtcNow;

                        // Nothing is saved per row in this method. Updates and adds are only
                        // queued, and SuccessCount counts queued rows. An account added by an
                        // earlier row is still queued as an insert and carries these changes.
                        if (existing.Id != 0)
                            await _unitOfWork.Accounts.UpdateAsync(existing);
                        result.SuccessCount++;
                    }
                    else
                    {
                        var newAccount = new Account
                        {
                            CompanyId = companyId,
                            AccountNumber = accountNumber,
                            Name = name,
                            AccountType = accountType,
                            AccountSubType = accountSubType,
                            Description = StripQuotes(record.Description),
                            OpeningBalance = record.OpeningBalance ?? 0,
                            OpeningBalanceDate = openingBalanceDate,
                            IsActive = record.IsActive ?? true,
                            IsSystem = false,
                            CreatedAt = DateTime.UtcNow,
                            UpdatedAt = DateTime.UtcNow
                        };

                        // AddAsync only stages the account; its Id stays 0 until the final save,
                        // which is what the Id check above uses to recognise an account added
                        // earlier in this file.
                        await _unitOfWork.Accounts.AddAsync(newAccount);
                        accountDict[key] = newAccount;
                        result.SuccessCount++;
                    }
                }
                catch (Exception ex)
                {
                    // The tracker is not cleared here, so accounts staged by earlier rows stay
                    // staged for the final save.
                    result.Errors.Add($"Row {rowNumber}: {ex.Message}");
                    result.ErrorCount++;
                }
            }

            // One save for all staged rows. If it throws, the fatal branch adds an error, but
            // SuccessCount still holds the rows staged before; for example ten staged rows and a
            // failing save leave SuccessCount 10 and Success false.
            await _unitOfWork.CompleteAsync();

            _logger.LogInformation("Chart of accounts import completed: {SuccessCount} succeeded, {ErrorCount} failed",
                result.SuccessCount, result.ErrorCount);
            result.Success = result.SuccessCount > 0;
        }
        catch (Exception ex)
        {
            result.Errors.Add("Fatal error: " + ex.Message);
            result.ErrorCount++;
            result.Success = false;
            _logger.LogError(ex, "Fatal error importing chart of accounts for company {CompanyId}", companyId);
        }

        return result;
    }

    /// <summary>
    /// Example: with prefix 'P-' and used numbers P-0003 and P-0010, the highest suffix is 10, so
    /// the result is P-0011. Each used number must be at least as long as the prefix, since the
    /// suffix is cut at prefix.Length; the callers pass sets filtered to numbers starting with the
    /// prefix.
    /// </summary>
    private static string NextNumber(string prefix, HashSet<string> usedNumbers)
    {
        // One past the highest numeric suffix among the used numbers, all of which carry the
        // prefix; a suffix that does not parse counts as 0, so the first number is 0001. The new
        // number joins the set, so later rows of the same import count past it.
        var highest = usedNumbers
            .Select(n => { int.TryParse(n[prefix.Length..], out var sequence); return sequence; })
            .DefaultIfEmpty(0)
            .Max();
        // D4 pads to four digits, so 9999 is followed by a five-digit suffix, 10000, rather than
        // wrapping.
        var number = $"{prefix}{highest + 1:D4}";
        usedNumbers.Add(number);
        return number;
    }

    /// <summary>
    /// Trims, then removes one matching pair of surrounding double or single quotes and trims
    /// again. Examples: a value of spaces around "Net 30" gives Net 30, 'x' gives x, a mismatched
    /// "x' is only trimmed, a bare pair of quotes becomes an empty string, and nested quotes lose
    /// only the outer pair. Null stays null.
    /// </summary>
    private static string? StripQuotes(string? value)
    {
        if (value is null) return null;
        var v = value.Trim();
        if (v.Length >= 2 && v[0] == '"' && v[^1] == '"') v = v[1..^1].Trim();
        else if (v.Length >= 2 && v[0] == '\'' && v[^1] == '\'') v = v[1..^1].Trim();
        return v;
    }

    #endregion
}
