// Replacement of the maker's code maintenance module (Talrenia.CodeMaintenance): the checks every
// code table row shares.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Talrenia.Common.Models;
using Talrenia.Common.Validation;

namespace Talrenia.CodeMaintenance;

public class BaseCodeMaintenanceLogic<TKey> where TKey : struct, IEquatable<TKey>
{
    /// <summary>
    /// Code and description are required and must fit the column lengths that the entity type
    /// declares.
    /// </summary>
    public virtual Task<ModelStateTracker> ValidateCode(ICode code, IEntityType entityType)
    {
        var tracker = new ModelStateTracker();
        Check(tracker, nameof(ICode.Code), code.Code, entityType);
        Check(tracker, nameof(ICode.Description), code.Description, entityType);
        return Task.FromResult(tracker);
    }

    private static void Check(ModelStateTracker tracker, string name, string value, IEntityType entityType)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            tracker.AddModelError(name, name + " is required");
            return;
        }
        var maxLength = entityType?.FindProperty(name)?.GetMaxLength();
        if (maxLength.HasValue && value.Length > maxLength.Value)
            tracker.AddModelError(name, $"{name} cannot be longer than {maxLength.Value} characters");
    }
}
