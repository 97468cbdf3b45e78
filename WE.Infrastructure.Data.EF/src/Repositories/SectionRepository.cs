/*
 * Reads sections from the EF context and turns them into query-model records for tables, reports,
 * single lookups and numbering. Each method starts from the inherited BuildQuery with a predicate
 * and, where given, an ordering. It then projects on the database side, so document and question
 * counts run as translated subqueries and no entities are loaded. Parent names come from a left
 * outer join (GroupJoin, then SelectMany with DefaultIfEmpty). The joins and question counts also
 * read the inherited _dbContext directly.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using WE.Common.Extensions;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;

namespace WE.Infrastructure.Data.EF.Repositories;

/// <summary>
/// Secion interface repository.
/// </summary>
internal sealed class SectionRepository: ReferenceFilialRepository<Section>, ISectionRepository
{
    /// <summary>
    /// Instatiates a new instance for the <see cref="SectionRepository"/> class.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    public SectionRepository(WeContext dbContext): base(dbContext)
    { }

    /// <summary>
    /// Gets sections.
    /// </summary>
    /// <param name="predicate">The filter predicate.</param>
    /// <param name="orderBy">The order function.</param>
    /// <returns>The sections.</returns>
    public async Task<IReadOnlyList<QmSectionTable>> GetSectionsAsync(Expression<Func<Section, bool>> predicate,
        Func<IQueryable<Section>, IOrderedQueryable<Section>> orderBy)
    {
        try
        {
            // The orderBy passed in is applied here, before the join, so the caller decides the
            // row order.
            var query = BuildQuery(predicate: predicate, orderBy: orderBy);
            
            // GroupJoin followed by SelectMany over DefaultIfEmpty is the LINQ form of a left
            // outer join. Top-level sections with no ParentId still yield a row, and p.Name comes
            // back null for them when translated to SQL. The parent side reads _dbContext.Sections
            // directly, so a parent is found even when the predicate would exclude it. QuestCount
            // is a correlated count of the questions whose document has this section's Id.
            var result = await query.GroupJoin(_dbContext.Sections,
                        s => s.ParentId,
                        p => p.Id,
                        (sec, par) => new
                        {
                            Id = sec.Id,
                            Num = sec.Num,
                            Name = sec.Name,
                            ParentId = sec.ParentId,
                            Internal = sec.Internal,
                            FilialId = sec.FilialId,
                            FilialName = sec.Filial!.Name,
                            DocCount = sec.Documents!.Count(),
                            QuestCount = _dbContext.Questions.Where(x => x.Document!.SectionId == sec.Id).Count(),
                            UserHasChanged = sec.UserHasChanged,
                            DateOfChange = sec.DateOfChange,
                            par
                        })
                    .SelectMany(
                        res => res.par.DefaultIfEmpty(),
                        (s, p) => new QmSectionTable(
                            id: s.Id,
                            num: s.Num,
                            name: s.Name,
                            parentId: s.ParentId,
                            parentName: p!.Name,
                            @internal: s.Internal,
                            filialId: s.FilialId,
                            filialName: s.FilialName,
                            userHasChanged: s.UserHasChanged,
                            dateOfChange: s.DateOfChange,
                            docCount: s.DocCount,
                            questCount: s.QuestCount))
                .ToListAsync();

            return result;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Gets sections witj their documents.
    /// </summary>
    /// <param name="predicate">The filter predicate.</param>
    /// <returns>The sections.</returns>
    public async Task<IReadOnlyList<QmSectionWithDocumentsReport>> GetSectionsWithDocumentsAsync(Expression<Func<Section, bool>> predicate)
    {
        try
        {
            // Sorting is fixed here: by Num, then by Name among equal numbers. For example, two
            // sections numbered 2 come out in alphabetical order after section 1.
            var query = BuildQuery(predicate: predicate,
                orderBy: o => o.OrderBy(m => m.Num)
                    .ThenBy(x => x.Name));
            
            // Each section carries a nested list of its documents, sorted by name, each with its
            // own question count. This is all built in one projection that EF translates.
            var result = await query.Select(x => new QmSectionWithDocumentsReport(
                id: x.Id, 
                num: x.Num, 
                name: x.Name,
                parentId: x.ParentId,
                documents: x.Documents!.OrderBy(x => x.Name).Select(d => new QmSectionWithDocumentsReport.QmDocument(
                        num: d.Num,
                        name: d.Name,
                        questCount: d.Questions!.Count()))
                    .ToList()))
                .ToListAsync();

            return result;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Gets public sections.
    /// </summary>
    /// <param name="filialId">The filialId.</param>
    /// <returns>The sections.</returns>
    public async Task<IReadOnlyList<QmSectionTable>> GetPublicSectionsAsync(Guid? filialId,
        Func<IQueryable<Section>, IOrderedQueryable<Section>>? orderBy)
    {
        try
        {
            // The predicate starts as always-true, and non-internal sections are then required, so
            // internal sections never appear in this list.
            var filter = PredicateBuilder.True<Section>()
                .And(m => !m.Internal);

            if (filialId is not null)
            {
                // The branch is skipped when filialId is null, so sections from every filial are
                // returned.
                filter = filter.And(m => m.FilialId == filialId.Value);                
            }

            var query = BuildQuery(predicate: filter, orderBy: orderBy);
            
            // No parent join is made here, so parentName is always null. docCount skips internal
            // documents, and questCount counts only questions whose document is not internal.
            var result = await query.Select(s => new QmSectionTable(
                    id: s.Id,
                    num: s.Num,
                    name: s.Name,
                    parentId: s.ParentId,
                    parentName: null,
                    @internal: s.Internal,
                    filialId: s.FilialId,
                    filialName: s.Filial!.Name,
                    userHasChanged: s.UserHasChanged,
                    dateOfChange: s.DateOfChange,
                    docCount: s.Documents!.Where(x => !x.Internal).Count(),
                    questCount: _dbContext.Questions.Where(x => x.Document!.SectionId == s.Id && !x.Document.Internal).Count()))
                .ToListAsync();

            return result;
        }
        catch
        {
            throw;
        }
    }
    
    /// <summary>
    /// Gets the next number for a child of a section.
    /// </summary>
    /// <returns>Next number.</returns>
    public async Task<int> GetNextNumberAsync(Guid? filialId, Guid? parentId)
    {
        try
        {
            // Starting from always-true means that, with both ids null, the maximum is taken over
            // every section BuildQuery yields.
            Expression<Func<Section, bool>> filter = PredicateBuilder.True<Section>();
            if (parentId is not null)
            {
                // parentId takes precedence, so filialId is ignored whenever a parent is given.
                filter = filter.And(m => m.ParentId == parentId);
            } else if (filialId is not null)
            {
                // Without a parent, only top-level sections (ParentId null) of that filial are
                // numbered.
                filter = filter.And(m => m.FilialId == filialId && m.ParentId == null);
            }
            
            var query = BuildQuery(predicate: filter);
            
            // The selector is nullable, so MaxAsync returns null on an empty set and the first
            // child gets 1. With existing numbers 1, 2 and 5, the result is 6, so gaps are not
            // filled.
            return (await query.MaxAsync(x => x.Num) ?? 0) + 1;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Gets whether the section is internal.
    /// </summary>
    /// <returns>True is internal, in another condition returns false.</returns>
    public async Task<bool> IsInternalAsync(Guid id)
    {
        try
        {
            // For a bool, FirstOrDefaultAsync yields false when no section has this id. A missing
            // section therefore reads the same as a public one.
            return await BuildQuery(m => m.Id == id)
                .Select(m => m.Internal)
                .FirstOrDefaultAsync();
        }
        catch
        {
            throw;
        }
    }
    
    /// <summary>
    /// Gets a section.
    /// </summary>
    /// <param name="id">The section id.</param> 
    /// <returns>The section.</returns>
    public async Task<QmSection?> GetSectionAsync(Guid id)
    {
        try
        {
            // The same left join as in GetSectionsAsync, but the parent side comes from
            // BuildQuery() with no predicate. A section without a parent gets a null parentName,
            // and an unknown id gives null.
            var result = await BuildQuery(predicate: m => m.Id == id)
                .GroupJoin(BuildQuery(),
                    section => section.ParentId,
                    parent => parent.Id,
                    (section, parent) => new
                    {
                        section,
                        parent
                    })
                .SelectMany(
                    res => res.parent.DefaultIfEmpty(),
                    (s, p) => new QmSection(id: s.section.Id, 
                        num: s.section.Num, 
                        name: s.section.Name,
                        parentId: s.section.ParentId,
                        parentName: p!.Name,
                        @internal: s.section.Internal,
                        filialId: s.section.FilialId,
                        filialName: s.section.Filial!.Name,
                        userHasChanged: s.section.UserHasChanged,
                        dateOfChange: s.section.DateOfChange
                            ))
                .FirstOrDefaultAsync();

            return result;
        }
        catch
        {
            throw;
        }
    }
}
