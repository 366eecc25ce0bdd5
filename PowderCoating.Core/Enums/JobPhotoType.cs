/*
 * Stage or purpose of a job photo, from before to completed.
 */
namespace PowderCoating.Core.Enums
{
    public enum JobPhotoType
    {
        Before = 0,
        Progress = 1,
        After = 2,
        QualityCheck = 3,
        Issue = 4,
        Completed = 5
    }
}
