/*
 * Names the HTML files of a document: GetAllAnchor matches file paths against the enum names,
 * while each Description holds a file name.
 */
using System.ComponentModel;

namespace WE.Common.Asop.Enums
{
    /// <summary>
    /// перечень типов файлов
    /// </summary>
    public enum FileType
    {
        [Description("About.htm")]
        About,
        [Description("Document.htm")]
        Document,
        [Description("Apendix.htm")]
        Apendix,
        [Description("Index.htm")]
        Index
    }
}
