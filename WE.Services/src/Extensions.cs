using WE.Common.Models;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;

namespace WE.Services;

/// <summary>
/// Вспомогательные средства DesignerService: поля поиска учебных курсов и построение дерева курса
/// для JqGrid.
/// </summary>
internal static class Extensions
{
    /// <summary>Поиск учебных курсов (значения SearchTableDto.search_param)</summary>
    internal enum SearchParam { All, Num, Name, TestingRegulation, UseName }

    /// <summary>Строки дерева: дочерние строки по ключу родителя (у корней - null) и строки по ключу.</summary>
    internal sealed record TreeSource<T>(ILookup<Guid?, T> Children, ILookup<Guid, T> Rows, Func<T, Guid> Key);

    internal static TreeSource<T> GetTreeSource<T>(this IEnumerable<T> rows, Func<T, Guid> key, Func<T, Guid?> parentKey) =>
        new(rows.ToLookup(parentKey), rows.ToLookup(key), key);

    /// <summary>Добавляет в список узлы дерева (ключ, родитель, уровень, лист) от родителя вглубь.</summary>
    internal static void GetTreeGridSource<T, TDto>(Guid? parentId, List<TDto> list, TreeSource<T> source, int level = 0)
        where TDto : JqgTreeModel, new()
    {
        foreach (var row in source.Children[parentId])
        {
            var key = source.Key(row);
            list.Add(new TDto { Id = key.ToString(), Parent = parentId?.ToString(), Level = level, IsLeaf = !source.Children[key].Any() });
            GetTreeGridSource(key, list, source, level + 1);
        }
    }

    /// <summary>Заполняет описание узла дерева курса по его строке.</summary>
    internal static void SetDoc(this CourseTreeDto item, TreeSource<QmCourseTree> source)
    {
        var row = source.Rows[Guid.Parse(item.Id)].First();
        (item.Name, item.Internal, item.ComponentType, item.Owner, item.Expanded) = (row.Name, row.Internal, row.ComponentType, row.Owner, row.ComponentType < 0);
    }

    /// <summary>Заполняет описание узла дерева курса обучающегося по его строке.</summary>
    internal static void SetDoc(this UserCourseTreeDto item, TreeSource<QmCourseTree> source)
    {
        var row = source.Rows[Guid.Parse(item.Id)].First();
        (item.Name, item.ComponentType, item.Expanded) = (row.Name, row.ComponentType, row.ComponentType < 0);
    }
}
