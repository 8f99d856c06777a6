using System.ComponentModel.DataAnnotations;

namespace Talletro.Shared.Models;

/// <summary>
/// An application of the suite, listed in the order of SortOrder.
/// </summary>
public class AppDefinition : ModelBase
{
    [Display, Required]
    public string? AppId { get => Get<string?>(); set => Set(value); }

    [Display]
    public int SortOrder { get => Get(0); set => Set(value); }
}
