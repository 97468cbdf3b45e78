/*
 * Gathers, for the given course ids, each course's theory modules and the documents attached to
 * them as report records. A predicate is passed to BuildQuery, and the result is projected and
 * read in one asynchronous EF Core query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Domain.Core.Enums;

namespace WE.Infrastructure.Data.EF.Repositories
{
    internal sealed partial class CourseRepository : ReferenceFilialRepository<Program>, ICourseRepository
    {
        /// <summary>
        /// A matched course with no theory modules still appears, with an empty module list.
        /// </summary>
        public async Task<IReadOnlyList<QmCourseTheoryReport>> GetCoursesDocumentsAsync(IEnumerable<Guid> courseIds)
        {
            // EF Core translates the nested projection, inner ToList calls included, into SQL, so
            // only the selected fields are read rather than whole entities.
            return await BuildQuery(p => courseIds.Contains(p.Id))
                .Select(p => new QmCourseTheoryReport(
                    p.Id,
                    p.FilialId,
                    p.Modules
                        .Where(m => m.Module.ComponentType == ComponentType.Theory)
                        .Select(m => new QmCourseTheoryReport.QmModule(
                            m.ModuleId,
                            m.Module.Name,
                            m.Module.Documents
                                .Select(d => new QmCourseTheoryReport.QmDocument(
                                    d.DocumentId,
                                    d.Document.SectionId))
                                .ToList()))
                        .ToList()))
                .ToListAsync();
        }
    }
}
