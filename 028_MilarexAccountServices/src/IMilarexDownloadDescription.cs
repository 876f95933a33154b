/*
 * Mutable text description of a download, tagged with a language and culture code and a type.
 */
namespace Milarex.AccountServices
{
    public interface IMilarexDownloadDescription
    {
        string Content { get; set; }

        string LanguageAndCultureCode { get; set; }

        string Type { get; set; }
    }
}
