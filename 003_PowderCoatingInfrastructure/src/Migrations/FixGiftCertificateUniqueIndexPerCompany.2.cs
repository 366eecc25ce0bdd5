using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260401141653_FixGiftCertificateUniqueIndexPerCompany")]
    public partial class FixGiftCertificateUniqueIndexPerCompany : Migration
    {
    }
}
