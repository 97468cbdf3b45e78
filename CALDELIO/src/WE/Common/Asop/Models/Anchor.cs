/*
 * One anchor found by GetAllAnchor: its id, the kind of file it came from and its paragraph's
 * text.
 */
using WE.Common.Asop.Enums;

namespace WE.Common.Asop.Models
{
    public class Anchor
    {
        public FileType File { set; get; }
        public string Id { set; get; }
        public string Text { set; get; }
    }
}
