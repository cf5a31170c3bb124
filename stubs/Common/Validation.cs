// Replacement of the maker's Talrenia.Common.Validation module: collected model errors and the
// exceptions the accounting library throws.
namespace Talrenia.Common.Validation;

public class ModelStateTracker
{
    public Dictionary<string, List<string>> Errors { get; } = new();

    public bool IsValid => Errors.Count == 0;

    public void AddModelError(string key, string message)
    {
        if (!Errors.TryGetValue(key, out var list)) Errors[key] = list = new List<string>();
        list.Add(message);
    }
}

public class ModelValidationException : Exception
{
    public string Key { get; }

    public ModelValidationException(string key, string message) : base(message)
    {
        Key = key;
    }
}

public class RecordNotFoundException : Exception
{
    public RecordNotFoundException(string message) : base(message) { }
}
