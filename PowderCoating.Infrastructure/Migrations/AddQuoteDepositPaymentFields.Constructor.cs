/*
 * Gives this EF Core migration an explicit public parameterless constructor that adds no setup
 * beyond the base Migration constructor.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using PowderCoating.Infrastructure.Data;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations
{
    public partial class AddQuoteDepositPaymentFields : Migration
    {
        /// <summary>
        /// The body is empty, so constructing it only runs the base initialization.
        /// </summary>
        public AddQuoteDepositPaymentFields()
        {
        }
    }
}
