using Microsoft.EntityFrameworkCore.Migrations;

namespace PowderCoating.Infrastructure.Migrations
{
    public partial class AddRefundStoreCreditLink : Migration
    {
    }
}
