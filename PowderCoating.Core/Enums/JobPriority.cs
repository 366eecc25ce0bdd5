/*
 * Job priority levels; higher values mean more pressing, with Rush highest.
 */
namespace PowderCoating.Core.Enums
{
    public enum JobPriority
    {
        Low = 0,
        Normal = 1,
        High = 2,
        Urgent = 3,
        Rush = 4
    }
}
