namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A stored AI item estimate, referenced by quote and job items. Each row created in a month
    /// counts as one AI photo-quote use of the company.
    /// </summary>
    public class AiItemPrediction : BaseEntity
    {
    }
}
