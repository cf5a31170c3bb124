/*
 * Extends IGLHeader<TKey> with an edit button string, a HasEdit flag, the header ID as text and a
 * status description.
 */
using System;
using Talrenia.Common.Models;

namespace Talrenia.Accounting.ViewModels.GLHeader
{
    public interface IGLHeaderViewModel<TKey> : IGLHeader<TKey>
        where TKey : struct, IEquatable<TKey>
    {
        string EditButton { get; set; }
        bool HasEdit { get; set; }
        string IDGLHeaderString { get; set; }
        string StatusDescription { get; set; }
    }

}
