using System.ComponentModel.DataAnnotations;

namespace Talletro.Shared.Models;

/// <summary>
/// An application of the suite, listed in the order of SortOrder.
/// </summary>
public class AppDefinition : ModelBase
{
    [Display(Name = "앱 아이디"), Required]
    public string? AppId { get => Get<string?>(); set => Set(value); }

    [Display(Name = "정렬 순서")]
    public int SortOrder { get => Get(0); set => Set(value); }
}
