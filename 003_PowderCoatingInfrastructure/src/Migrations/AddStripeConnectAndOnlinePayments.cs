using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace PowderCoating.Infrastructure.Migrations {
    /// <inheritdoc />
    public partial class AddStripeConnectAndOnlinePayments : Migration {

    }
}
