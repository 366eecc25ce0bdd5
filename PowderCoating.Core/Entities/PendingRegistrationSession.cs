namespace PowderCoating.Core.Entities
{
    /// <summary>
    /// A registration waiting on its paid signup to complete. Platform-wide, not a BaseEntity.
    /// </summary>
    public class PendingRegistrationSession
    {
        public int Id { get; set; }
    }
}
