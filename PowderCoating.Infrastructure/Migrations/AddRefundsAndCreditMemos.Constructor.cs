/*
 * Gives this partial Entity Framework Core migration class an empty public parameterless
 * constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddRefundsAndCreditMemos : Migration
    {
        public AddRefundsAndCreditMemos()
        {
        }
    }
}
