using Mddso.Common.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// Factory for creating extractors representing different types of download results.
/// Responsible for instantiating the appropriate extractor based on the type of the provided download result.
/// </summary>
/// <param name="serviceProvider">
/// The service provider used to resolve dependencies for extractor instances.
/// </param>
public class ExtractorFactory(IServiceProvider serviceProvider) : IExtractorFactory
{
    /// <summary>
    /// Retrieves the appropriate extractor for the provided download result.
    /// </summary>
    /// <param name="downloadResult">The result of the download operation, which determines the extractor to be used.</param>
    /// <returns>The extractor capable of processing the specified download result type.</returns>
    /// <exception cref="NotSupportedException">Thrown when no extractor can be used for the given download result type.</exception>
    public IExtractor GetExtractor(DownloadResult downloadResult)
    {
        // The registration key is the short runtime type name of the download result, not the
        // declared type. A subclass therefore needs its own keyed registration, and two types with
        // the same name in different namespaces would share one key.
        return serviceProvider.GetKeyedService<IExtractor>(downloadResult.GetType().Name)
            ?? throw new NotSupportedException($"No extractor registered for {downloadResult.GetType().Name}.");
    }
}
