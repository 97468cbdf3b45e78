/*
 * Lists the markup operations MarkupDocument can apply. Each value chooses whether existing name
 * bookmarks are removed first and whether all paragraphs or only numbered ones get new bookmarks;
 * DeletingBookmarks only removes them.
 */
using System.ComponentModel;

namespace WE.Common.Asop.Enums
{
    /// <summary>
    /// перечень операций разметки
    /// </summary>
    public enum MarkupType
    {
        [Description("Разметить абзацы, сохранив ранее созданные закладки")]
        MarkupParagraphsKeepingBookmarks,
        [Description("Разметить абзацы, удалив ранее созданные закладки")]
        MarkupParagraphsDeletingBookmarks,
        [Description("Разметить нумерованные абзацы, сохранив ранее созданные закладки")]
        MarkupNumberedParagraphsKeepingBookmarks,
        [Description("Разметить нумерованные абзацы, удалив ранее созданные закладки")]
        MarkupNumberedParagraphsDeletingBookmarks,
        [Description("Удалить все закладки")]
        DeletingBookmarks
    }
}
