namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A photo attached to a quote; counted against the plan's per-quote photo limit.
    /// </summary>
    public class QuotePhoto : BaseEntity
    {
        public int QuoteId { get; set; }
        /// <summary>
        /// True when the photo was taken for AI analysis of the quote.
        /// </summary>
        public bool IsAiAnalysisPhoto { get; set; }
    }
}
