using PowderCoating.Application.DTOs.AI;
using PowderCoating.Core.Entities;

namespace PowderCoating.Application.Interfaces;

/// <summary>
/// Estimates a quote item from photos and a description.
/// </summary>
public interface IAiQuoteService
{
    Task<AiAnalyzeItemResult> AnalyzeItemAsync(
        AiAnalyzeItemRequest request,
        List<(byte[] data, string contentType, string fileName)> photos,
        CompanyOperatingCosts costs,
        decimal avgPowderCostPerLb,
        CompanyAiContext? context = null);
}
