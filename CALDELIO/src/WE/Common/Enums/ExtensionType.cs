/*
 * Lists file kinds, each with its dotted extension in the Description attribute (pdf carries
 * ".pdf"); none is the first value and so the enum's default.
 */
using System.ComponentModel;

namespace WE.Common.Enums
{
    public enum ExtensionType
    {
        [Description("")]
        none,
        [Description(".jpg")]
        jpg,
        [Description(".jpeg")]
        jpeg,
        [Description(".png")]
        png,
        [Description(".docx")]
        docx,
        [Description(".xlsx")]
        xlsx,
        [Description(".pptx")]
        pptx,
        [Description(".pdf")]
        pdf,
        [Description(".odt")]
        odt,
        [Description(".xml")]
        xml,
        [Description(".zip")]
        zip,
    }
}
