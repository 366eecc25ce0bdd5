using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <summary>
    /// Adds the <c>Deposits</c> table (partner deposit tracking) and the
    /// <c>Jobs.DepositDeductedAmount</c> column.
    /// All statements are idempotent — they use IF NOT EXISTS guards so the
    /// migration is safe to re-run if it was previously applied manually.
    /// </summary>
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260329005838_AddDeposits")]
    public partial class AddDeposits : Migration
    {
        /// <summary>
        /// Each statement checks only that its column or table exists by name, so an existing
        /// DepositDeductedAmount of any type is left alone, and the indexes are created only in the
        /// same run that creates Deposits; an existing Deposits table keeps whatever indexes it
        /// already has. Because the new column is NOT NULL with a default of 0, SQL Server fills 0
        /// into every existing Jobs row, so jobs created before this change read as having no
        /// deposit deducted. Deposits holds foreign keys to Customers, Partners, Quotes, Jobs,
        /// PartnerPayments and PartnerCreditSettlements, so all six tables must already exist. With
        /// ON DELETE NO ACTION, deleting any referenced row fails while a Deposits row still points
        /// at it, until that deposit is removed or its nullable link is cleared. CustomerId and
        /// PartnerId are required, so every deposit names both a customer and a partner. The quote,
        /// job, payment and settlement links may stay null.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ── Jobs: new column ──────────────────────────────────────────────
            migrationBuilder.Sql("""
                IF NOT EXISTS (
                    SELECT 1 FROM sys.columns
                    WHERE object_id = OBJECT_ID(N'[dbo].[Jobs]') AND name = N'DepositDeductedAmount'
                )
                BEGIN
                    ALTER TABLE [dbo].[Jobs]
                        ADD [DepositDeductedAmount] decimal(18,2) NOT NULL
                            CONSTRAINT [DF_Jobs_DepositDeductedAmount] DEFAULT 0;
                END
                """);

            // ── Deposits table ────────────────────────────────────────────────
            migrationBuilder.Sql("""
                IF NOT EXISTS (
                    SELECT 1 FROM sys.objects
                    WHERE object_id = OBJECT_ID(N'[dbo].[Deposits]') AND type = N'U'
                )
                BEGIN
                    CREATE TABLE [dbo].[Deposits] (
                        [Id]                        int            NOT NULL IDENTITY,
                        [Amount]                    decimal(18,2)  NOT NULL,
                        [AmountDeducted]             decimal(18,2)  NOT NULL CONSTRAINT [DF_Deposits_AmountDeducted] DEFAULT 0,
                        [PaymentMethod]              nvarchar(50)   NOT NULL,
                        [Reference]                  nvarchar(200)  NULL,
                        [ReceiptGenerated]           bit            NOT NULL CONSTRAINT [DF_Deposits_ReceiptGenerated] DEFAULT 0,
                        [Notes]                      nvarchar(1000) NULL,
                        [DepositedAt]                datetime2      NOT NULL,
                        [CustomerId]                 int            NOT NULL,
                        [PartnerId]                  int            NOT NULL,
                        [QuoteId]                    int            NULL,
                        [JobId]                      int            NULL,
                        [PartnerPaymentId]           int            NULL,
                        [PartnerCreditSettlementId]  int            NULL,
                        [CreatedAt]                  datetime2      NOT NULL,
                        [CreatedBy]                  nvarchar(max)  NULL,
                        [ModifiedAt]                 datetime2      NULL,
                        [ModifiedBy]                 nvarchar(max)  NULL,
                        [DeletedAt]                  datetime2      NULL,
                        [DeletedBy]                  nvarchar(max)  NULL,
                        [GlobalExternalId]           nvarchar(max)  NULL,
                        [IsDeleted]                  bit            NOT NULL DEFAULT 0,

                        CONSTRAINT [PK_Deposits] PRIMARY KEY ([Id]),
                        CONSTRAINT [FK_Deposits_Customers_CustomerId]
                            FOREIGN KEY ([CustomerId]) REFERENCES [dbo].[Customers]([Id])
                            ON DELETE NO ACTION,
                        CONSTRAINT [FK_Deposits_Partners_PartnerId]
                            FOREIGN KEY ([PartnerId]) REFERENCES [dbo].[Partners]([Id])
                            ON DELETE NO ACTION,
                        CONSTRAINT [FK_Deposits_Quotes_QuoteId]
                            FOREIGN KEY ([QuoteId]) REFERENCES [dbo].[Quotes]([Id])
                            ON DELETE NO ACTION,
                        CONSTRAINT [FK_Deposits_Jobs_JobId]
                            FOREIGN KEY ([JobId]) REFERENCES [dbo].[Jobs]([Id])
                            ON DELETE NO ACTION,
                        CONSTRAINT [FK_Deposits_PartnerPayments_PartnerPaymentId]
                            FOREIGN KEY ([PartnerPaymentId]) REFERENCES [dbo].[PartnerPayments]([Id])
                            ON DELETE NO ACTION,
                        CONSTRAINT [FK_Deposits_PartnerCreditSettlements_PartnerCreditSettlementId]
                            FOREIGN KEY ([PartnerCreditSettlementId]) REFERENCES [dbo].[PartnerCreditSettlements]([Id])
                            ON DELETE NO ACTION
                    );

                    CREATE INDEX [IX_Deposits_CustomerId]
                        ON [dbo].[Deposits] ([CustomerId]);

                    CREATE INDEX [IX_Deposits_JobId]
                        ON [dbo].[Deposits] ([JobId]);

                    CREATE INDEX [IX_Deposits_PartnerCreditSettlementId]
                        ON [dbo].[Deposits] ([PartnerCreditSettlementId]);

                    CREATE INDEX [IX_Deposits_PartnerId]
                        ON [dbo].[Deposits] ([PartnerId]);

                    CREATE INDEX [IX_Deposits_PartnerPaymentId]
                        ON [dbo].[Deposits] ([PartnerPaymentId]);

                    CREATE INDEX [IX_Deposits_QuoteId]
                        ON [dbo].[Deposits] ([QuoteId]);
                END
                """);
        }
    }
}
