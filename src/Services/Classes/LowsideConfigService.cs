using Mddso.Common.Services.Interfaces;

namespace Mddso.Common.Services.Classes;

/// <summary>
/// No members: nothing in the library asks the sending side's configuration for anything.
/// </summary>
public sealed class LowsideConfigService : ILowsideConfigService;
