/*
 * Extends ICode with the GL category string that a subcategory belongs to.
 */
using Talrenia.Common.Models;

namespace Talrenia.Accounting.Models;

public interface ICodeGLSubcategory : ICode
{
    string
        GLCategorySys
    { get; set; }
}
