namespace PowderCoating.Core.Enums
{
    /// <summary>
    /// Stored as ints on Company.SubscriptionPlan and SubscriptionPlanConfig.Plan; keep the values
    /// fixed. Starter is 0, so a company whose plan was never set gets the Starter limits.
    /// </summary>
    public enum SubscriptionPlan
    {
        Starter = 0,
        Basic = 1,
        Pro = 2,
        Enterprise = 3
    }
}
