namespace NetDriveManager.Core.Performance;

/// <summary>Un réglage du client SMB de l'OS, tel que le catalogue le décrit.</summary>
public sealed record PerformanceDefinition(string Key, string Label, string Description, bool SecurityImpact,
                                           string RecommendedValue, bool RecommendedByDefault);

/// <summary>Un réglage avec sa valeur actuelle sur le poste (null = non défini).</summary>
public sealed record PerformanceSetting(string Key, string Label, string Description, bool SecurityImpact,
                                        string? CurrentValue, string RecommendedValue, bool RecommendedByDefault)
{
    public static PerformanceSetting From(PerformanceDefinition definition, string? currentValue)
        => new(definition.Key, definition.Label, definition.Description, definition.SecurityImpact,
               currentValue, definition.RecommendedValue, definition.RecommendedByDefault);
}

public sealed record PerformanceApplyItem(string Key, bool Success);

public sealed record PerformanceApplyResult(IReadOnlyList<PerformanceApplyItem> Items, string Message);

public sealed record PerformanceRevertResult(bool Ok, string? Message);

public interface IPerformanceTuner
{
    bool IsSupported { get; }
    Task<IReadOnlyList<PerformanceSetting>> GetSettingsAsync();
    /// <summary>Applique les réglages choisis en une seule élévation.</summary>
    Task<PerformanceApplyResult> ApplyAsync(IEnumerable<string> keys);
    /// <summary>Rétablit les valeurs d'avant la première application.</summary>
    Task<PerformanceRevertResult> RevertAsync();
}
