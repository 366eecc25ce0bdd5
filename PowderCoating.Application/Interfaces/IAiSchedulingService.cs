using PowderCoating.Application.DTOs.Scheduling;

namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Suggests oven batches for the jobs waiting to be coated.
/// </summary>
public interface IAiSchedulingService
{
    Task<BatchScheduleSuggestion> SuggestBatchesAsync(BatchSchedulingRequest request);
}
