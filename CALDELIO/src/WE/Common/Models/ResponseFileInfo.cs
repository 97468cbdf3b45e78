/*
 * Carries a file's name, extension enum and bytes, and derives from the extension a MIME content
 * type and a timestamped file name. Both derived values are computed on first read and cached in
 * their backing fields, so once set they no longer follow later changes to Extension or Name.
 */
using System;
using WE.Common.Enums;
using WE.Common.Extensions;

namespace WE.Common.Models
{
    public class ResponseFileInfo
    {
        private string? _contentType = null;
        /// <summary>
        /// This field is public, so assigning a non-empty value before the first read makes
        /// FullName return that value unchanged.
        /// </summary>
        public string? _fullName = null;
        public string Name { get; set; } = null!;
        public ExtensionType Extension { get; set; }
        public string FileExtension => Extension.Description();
        public byte[] Data { get; set; } = null!;
        public string ContentType
        {
            get
            {
                // Extensions without a case leave _contentType null, so the switch runs again on
                // every read and ContentType returns null.
                if (string.IsNullOrEmpty(_contentType))
                {
                    switch (this.Extension)
                    {
                        case ExtensionType.docx:
                            this._contentType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                            break;
                        case ExtensionType.xlsx:
                            this._contentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                            break;
                        case ExtensionType.pptx:
                            this._contentType = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
                            break;
                        case ExtensionType.odt:
                            this._contentType = "application/vnd.oasis.opendocument.text";
                            break;
                        case ExtensionType.zip:
                            this._contentType = "application/zip";
                            break;
                        case ExtensionType.pdf:
                            this._contentType = "application/pdf";
                            break;
                        case ExtensionType.xml:
                            this._contentType = "application/xml";
                            break;
                        case ExtensionType.jpg:
                        case ExtensionType.jpeg:
                            this._contentType = "image/jpeg";
                            break;
                        case ExtensionType.png:
                            this._contentType = "image/png";
                            break;
                    }
                }

                return this._contentType;
            }
        }
        public string FullName
        {
            get
            {
                if (string.IsNullOrEmpty(_fullName))
                {
                    // E.g. Name "report" becomes "report_" plus the current local time in the
                    // current culture's format, passed through ToFileName, followed by the same
                    // text FileExtension returns; the time is fixed at the first read.
                    _fullName = (Name + "_" + DateTime.Now.ToString()).ToFileName() + this.Extension.Description();
                }

                return _fullName;
            }
        }
    }
}
