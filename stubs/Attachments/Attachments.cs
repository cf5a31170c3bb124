// Replacement of the maker's attachments module (Talrenia.Attachments): the library only takes
// the helper as a parameter and calls none of its members.
namespace Talrenia.Attachments.Common.Helpers;

public interface IAttachments<TKey> where TKey : struct, IEquatable<TKey> { }
