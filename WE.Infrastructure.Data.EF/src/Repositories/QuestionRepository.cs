using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using WE.Domain.Core.Entities;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces.Repositories;
using WE.Infrastructure.Data.EF.Contexts;
using WE.Common.Extensions;
using Z.EntityFramework.Plus;

namespace WE.Infrastructure.Data.EF.Repositories
{
    /// <summary>
    /// репозиторий для работы с вопросами
    /// </summary>
    internal sealed class QuestionRepository : ReferenceFilialRepository<Question>, IQuestionRepository
    {
        #region Конструкторы

        /// <param name="dbContext">контекст БД</param>
        public QuestionRepository(WeContext dbContext)
            : base(dbContext)
        {        
        }

        #endregion

        #region Публичные методы
        
        /// <summary>
        /// Получить filial id вопроса
        /// </summary>
        /// <param name="questId">Id вопроса</param>
        /// <returns>filial id вопроса</returns>
        public async Task<Guid?> GetSectionFilialIdAsync(Guid questId)
        {
            try
            {
                // The filial is taken from the question's document section, not from the
                // question's own FilialId. The result is null when the question does not exist or
                // that section has no filial.
                return await BuildQuery(m => (m.Id == questId)).Select(m=>m.Document.Section.FilialId).FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        ///  Получить следующий номер вопроса
        /// </summary>
        /// <param name="filialId">филиал в котором осуществляется работа</param>
        /// <param name="sectionId">раздел перечня в которм осуществляется работа</param>
        /// <param name="documentId">документ перечня вопросов в котором осуществляется работа</param>        
        /// <param name="curUserFilialId">id филиала пользователя </param>        
        /// <returns>номер</returns>
        public async Task<int> GetNextNumberAsync(Guid? filialId, Guid? sectionId, Guid? documentId, Guid? curUserFilialId)
        {
            // Only the most specific scope is applied, in the order document, then section, then
            // filial. With a document id, the section and filial ids are ignored. With none of the
            // three, numbering runs over every question BuildQuery returns.
            try
            {
                // ограничения для запроса
                Expression<Func<Question, bool>> predicate = PredicateBuilder.True<Question>();
            
                // условие для документа
                if (documentId != null)
                    predicate = predicate.And(m => (m.DocumentId == documentId.Value)
                    );
                else if (sectionId != null)
                {
                    // документа нет, проверять на раздел
                    predicate = predicate.And(m => (m.Document.SectionId == sectionId.Value)
                    );
                }
                else if (filialId != null)
                {
                    // раздела нет, проверяем на филиал
                    predicate = predicate.And(m => (m.Document.Section.FilialId == filialId.Value)
                    );
                }

                // фильтруем по филиалу
                if (curUserFilialId != null)
                    predicate = predicate.And(m => (m.FilialId == curUserFilialId));

                // A null maximum counts as 0, so numbering starts at 1 when nothing matches. If
                // the largest matching number is 7, the next one is 8. Gaps left by deleted
                // questions are not reused.
                int? max = await BuildQuery(predicate).MaxAsync(x => x.Num);
                // Two callers that read the same maximum before either saves will get the same
                // number. Nothing here reserves the value.
                return (max ?? 0) + 1;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>Наибольший номер тестового задания документа (0, если заданий нет).</summary>
        public async Task<int> GetMaxNumberAsync(Guid? documentId) =>
            await BuildQuery(m => m.DocumentId == documentId).MaxAsync(m => m.Num) ?? 0;

        /// <summary>Копия тестового задания (документ и файл - исходного) с новыми полями.</summary>
        public async Task<Question> CopyQuestionAsync(Guid id, int? num, string name, WE.Domain.Core.Enums.QuestionType questType,
            double weight, string bookMark, bool showHint, string userHasChanged, Guid? filialId)
        {
            var source = await GetAsync(id) ?? throw new Exception("Запись не найдена");
            var copy = new Question(num, name, questType, bookMark, showHint, weight, source.DocumentId, filialId,
                source.FileData, source.FileExtension, userHasChanged);
            await AddAsync(copy);
            return copy;
        }

        /// <summary>Тестовые задания по условию, не включенные в модуль.</summary>
        public async Task<IReadOnlyList<QmQuestionTable>> GetNotIncludedInModuleDocumentQuestionsAsync(Guid moduleId,
            Expression<Func<Question, bool>> predicate, Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy, int skip, int take) =>
            await GetQuestionsAsync(predicate.And(m => !m.Modules.Any(x => x.ModuleId == moduleId)), orderBy, skip, take);

        /// <summary>
        /// Получить список Id вопросов
        /// </summary>
        /// <param name="documentId">документ</param>
        /// <returns>список Id вопросов</returns>
        public async Task<IReadOnlyList<Guid>> GetQuestionIdsAsync(Guid documentId)
        {
            try
            {
                // The order of the ids is not defined. A document with no questions gives an empty
                // list.
                return await BuildQuery(m => (m.DocumentId == documentId)).Select(m => m.Id).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить список закладок документа, у которых есть в нем вопросы
        /// </summary>
        /// <param name="documentId">документ</param>
        /// <returns>список закладок</returns>
        public async Task<IReadOnlyList<string>> GetDocumentBookmarksHaveQuestionsAsync(Guid documentId)
        {
            try
            {
                // Null and empty bookmarks are left out, and Distinct makes each bookmark appear
                // once even when several questions share it. The order of the returned bookmarks
                // is not defined.
                return await BuildQuery(m => (m.DocumentId == documentId) && !string.IsNullOrEmpty(m.BookMark))
                    .Select(m => m.BookMark)
                    .Distinct()
                    .ToListAsync();
            }
            catch
            {
                throw;
            }

        }
                 
        /// <summary>
        /// Получить таблицу вопросов
        /// </summary>
        /// <param name="predicate">условие по которому делается выборка вопросов</param>
        /// <param name="orderBy">режим сортировки</param>
        /// <param name="skip">страницирование</param>
        /// <param name="take">страницирование</param>
        public async Task<IReadOnlyList<QmQuestionTable>> GetQuestionsAsync(Expression<Func<Question, bool>> predicate
                , Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy, int skip, int take)
        {
            try
            {
                // Answer, ticket and module counts are computed by the database for each row of
                // the page. Only the requested slice of skip and take is read, after the caller's
                // ordering is applied.
                return await BuildQuery(predicate, orderBy,skip:skip, take:take)
                    .Select(m => new QmQuestionTable( 
                        m.Id,
                
                        // Номер вопроса
                        m.Num, 

                        //наименование вопроса.       
                        m.Name,

                        //тип вопроса.
                        m.QuestType,

                        //закладка.
                        m.BookMark,

                        //признак видимости подсказки до ответа.
                        m.ShowHint,

                        //вес.
                        m.Weight,

                        // id определения
                        m.DocumentId,

                        // сокр. наименование определения
                        m.Document.Name,

                        // id раздела перечня
                        m.Document.SectionId,

                        // сокр. наименование раздела перечня
                        m.Document.Section.Name,

                        // id филиала
                        m.Document.Section.FilialId,

                        // сокр. наименование филиала
                        m.Document.Section.Filial.Name, 

                        // филиал вопроса
                        m.FilialId,

                        // сокр. наименование филиала вопроса
                        m.Filial.Name, 

                        //признак наличия файла.
                        m.FileExtension,

                        //кем последний раз изменено
                        m.UserHasChanged,

                        //дата изменения.
                        m.DateOfChange,

                        // кол-во ответов
                        m.Answers.Count,   
                        
                        // кол-во задач
                        m.Tickets.Count,
                        
                        // кол-во модулей
                        m.Modules.Count
                        
                    )


                ).ToListAsync();
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Получить список вопросов
        /// </summary>
        /// <param name="ids">список вопросов</param>
        /// <returns>вопросы</returns>
        public async Task<IReadOnlyList<QmQuestion>> GetQuestionsAsync(IEnumerable<Guid> ids)
        {
            try
            {
                // The id collection is translated into an IN list over question ids. An empty
                // collection gives an empty result, and ids that match nothing are dropped rather
                // than returned as nulls. The result order follows the database, not the order of
                // ids.
                return await BuildQuery(x => ids.Contains(x.Id))
                    .Select(m => new QmQuestion( 
                            m.Id,
                
                                // Номер вопроса
                                m.Num, 

                                //наименование вопроса.       
                                m.Name,

                                //тип вопроса.
                                m.QuestType,

                                //закладка.
                                m.BookMark,

                                //признак видимости подсказки до ответа.
                                m.ShowHint,

                                //вес.
                                m.Weight,

                                // id определения
                                m.DocumentId,

                                // сокр. наименование определения
                                m.Document.Name,

                                // id раздела перечня
                                m.Document.SectionId,

                                // сокр. наименование раздела перечня
                                m.Document.Section.Name,

                                // id филиала
                                m.Document.Section.FilialId,

                                // сокр. наименование филиала
                                m.Document.Section.Filial.Name, 

                                // филиал вопроса
                                m.FilialId,

                                // сокр. наименование филиала вопроса
                                m.Filial.Name, 

                                //признак наличия файла.
                                m.FileExtension,

                                //кем последний раз изменено
                                m.UserHasChanged,

                                //дата изменения.
                                m.DateOfChange


                        )
                    ).ToListAsync();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить вопрос
        /// </summary>
        /// <param name="id">id вопроса</param>
        /// <returns>вопрос</returns>
        public async Task<QmQuestion> GetQuestionAsync(Guid id)
        {
            try
            {
                // The result is null when no question has this id.
                return await BuildQuery(m=>m.Id==id)
                    .Select(m => new QmQuestion(
                        m.Id,

                        // Номер вопроса
                        m.Num,

                        //наименование вопроса.       
                        m.Name,

                        //тип вопроса.
                        m.QuestType,

                        //закладка.
                        m.BookMark,

                        //признак видимости подсказки до ответа.
                        m.ShowHint,

                        //вес.
                        m.Weight,

                        // id определения
                        m.DocumentId,

                        // сокр. наименование определения
                        m.Document.Name,

                        // id раздела перечня
                        m.Document.SectionId,

                        // сокр. наименование раздела перечня
                        m.Document.Section.Name,

                        // id филиала
                        m.Document.Section.FilialId,

                        // сокр. наименование филиала
                        m.Document.Section.Filial.Name,

                        // филиал вопроса
                        m.FilialId,

                        // сокр. наименование филиала вопроса
                        m.Filial.Name,

                        //признак наличия файла.
                        m.FileExtension,

                        //кем последний раз изменено
                        m.UserHasChanged,

                        //дата изменения.
                        m.DateOfChange
                    ))
                    .FirstOrDefaultAsync();
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Получить вопросы с ответами
        /// </summary>
        /// <param name="Ids">id вопросов</param>
        /// <returns>список вопросов с ответами</returns>
        public IReadOnlyList<QmQuestionExtended> GetQuestionsExtended(IEnumerable<Guid> Ids)
        {
            try
            {
                // This runs synchronously and loads FileData for every requested question. The
                // answer list keeps no explicit order, unlike the report query. Ids is enumerated
                // when the query runs, so a lazy sequence is read at that point.
                return BuildQuery( x => Ids.Contains(x.Id))
                    .Select(m => new QmQuestionExtended(
                         m.Id,
                     
                        // Номер вопроса
                         m.Num, 

                        //наименование вопроса.       
                         m.Name,

                        //тип вопроса.
                        m.QuestType,

                        //закладка.
                        m.BookMark,

                        //признак видимости подсказки до ответа.
                        m.ShowHint,

                        //вес.
                        m.Weight,

                        // id определения
                        m.DocumentId,

                        // сокр. наименование определения
                        m.Document.Name,

                        // id раздела перечня
                        m.Document.SectionId,

                        // сокр. наименование раздела перечня
                        m.Document.Section.Name,

                        // id филиала
                        m.Document.Section.FilialId,

                        // сокр. наименование филиала
                        m.Document.Section.Filial.Name, 

                        // филиал вопроса
                        m.FilialId,

                        // сокр. наименование филиала вопроса
                        m.Filial.Name, 

                        //признак наличия файла.
                        m.FileExtension,

                        // файл
                        m.FileData,

                        //кем последний раз изменено
                        m.UserHasChanged,

                        //дата изменения.
                        m.DateOfChange,

                        m.Answers.Select(a => new QmAnswer(
                            a.Id,
                            a.Num,
                            a.Name,
                            a.Conformity,
                            a.Numeric,
                            a.Prec,
                            a.Correct
                        )).ToList()
                      )).ToList();   
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить файл вопроса
        /// </summary>
        /// <param name="id">вопрос</param>
        /// <returns>файл</returns>
        public QmFile GetQuestionFileData(Guid id)
        {
            try
            {
                // The result is null when the question does not exist. FileData and FileExtension
                // are returned as stored, even when the question has no file.
                return BuildQuery(m => m.Id == id)
                    .Select(m => new QmFile(m.Id, m.FileData, m.FileExtension))
                    .FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить определение вопроса
        /// </summary>
        /// <param name="id">Id вопроса</param>
        /// <returns>определение</returns>
        public async Task<QmName> GetDocumentByQuestionIdAsync(Guid id)
        {
            try
            {
                // The HasValue condition keeps rows without a document out of the query, so
                // DocumentId!.Value is only read where a document is set. A question with no
                // document gives null, the same as a missing id.
                return await BuildQuery(m => m.Id == id && m.DocumentId.HasValue).Select(m=> new QmName(m.DocumentId!.Value, m.Document.Name)).FirstOrDefaultAsync();                
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить вопросы с ответами
        /// </summary>
        /// <param name="predicate">условие</param>
        /// <param name="orderBy">режим сортировки</param>
        /// <returns>список вопросов с ответами</returns>
        public async Task<IReadOnlyList<QmQuestionReport>> GetQuestionsReportDataAsync(Expression<Func<Question, bool>> predicate
                , Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy)
        {
            try
            {
                // Answers are sorted by their number inside each question, so reports list them in
                // a stable order. The question list is not paged: every question matching the
                // predicate is loaded together with all its answers.
                return await BuildQuery(predicate, orderBy)
                        .Select(m => new QmQuestionReport(
                            m.Id,

                                // Номер вопроса
                            m.Num,

                            //наименование вопроса.       
                            m.Name,

                            //тип вопроса.
                            m.QuestType,

                            //закладка.
                            m.BookMark,

                            //признак видимости подсказки до ответа.
                            m.ShowHint,

                            // id определения
                            m.DocumentId,

                            // сокр. наименование определения
                            m.Document.Name,

                            // id филиала
                            m.FilialId,

                            m.Answers.OrderBy(x => x.Num).Select(a => new QmAnswerReport(
                                a.Id,
                                a.Num,
                                a.Name,
                                a.Conformity,
                                a.Numeric,
                                a.Prec,
                                a.Correct
                            )).ToList()
                        )

                      ).ToListAsync(); 
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// Получить список файлов вопросов
        /// </summary>
        /// <param name="docimentid">определение</param>
        /// <returns>список файлов</returns>
        public IReadOnlyList<QmFile> GetDocumentQuestionsFileData(Guid docimentid)
        {
            try
            {
                // Only questions that have a file extension are taken, so the list holds one entry
                // per question with a file. The file contents are loaded for all of them at once.
                return BuildQuery(m => m.DocumentId== docimentid && !string.IsNullOrEmpty(m.FileExtension))
                    .Select(m => new QmFile(m.Id, m.FileData, m.FileExtension))
                    .ToList();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить вопросы определения
        /// </summary>
        /// <param name="documentId">документ</param>
        /// <returns>список вопросов</returns>
        public IReadOnlyList<Question> GetQuestionsByDocumentId(Guid documentId)
        {
            try
            {
                // Full entities are returned, not a projection, so every mapped column of each
                // question in the document is read.
                return BuildQuery(m => m.DocumentId == documentId).ToList();
            }
            catch
            {
                throw ;
            }
        }

        /// <summary>
        ///  Получить все вопросы с ответами
        /// </summary>
        /// <param name="id">id вопроса</param>
        /// <returns>вопрос со всеми ответами</returns>
        public Question GetQuestionFullDataSet(Guid id)
        {
            try
            {            
                Expression<Func<Question, bool>> predicate = (m => m.Id == id);
                // Answers are included so the returned entity carries its answers. Without this
                // include the Answers collection would not be loaded by this query.
                var includes = new List<Expression<Func<Question, object>>>()
                {
                    x=> x.Answers
                };

                // No ordering is passed, and FirstOrDefault gives null when the id is not found.
                return  BuildQuery(predicate, null, includes).FirstOrDefault();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Получить вопросы для модуля
        /// </summary>
        /// <param name="predicate">условие по которому делается выборка вопросов</param>
        /// <param name="orderBy">режим сортировки</param>
        /// <param name="moduleId">id модуля</param>
        /// <param name="skip">страницирование</param>
        /// <param name="take">страницирование</param>
        public async Task<IReadOnlyList<QmModuleQuestion>> GetModuleQuestionsAsync(Expression<Func<Question, bool>> predicate
                , Func<IQueryable<Question>, IOrderedQueryable<Question>> orderBy, Guid moduleId, int skip, int take)
        {
            try
            {
                // Membership in the module is returned as a flag on each row, not used as a
                // filter. The page holds every question matching the predicate, whether or not it
                // is already in the module. Paging and sorting come from the caller through
                // BuildQuery.
                return await BuildQuery(predicate, orderBy,skip:skip, take:take)
                    .Select(m => new QmModuleQuestion( 
                        m.Id,
                
                        // Номер вопроса
                        m.Num, 

                        //наименование вопроса.       
                        m.Name,

                        //тип вопроса.
                        m.QuestType,

                        //закладка.
                        m.BookMark,

                        //признак видимости подсказки до ответа.
                        m.ShowHint,

                        //вес.
                        m.Weight,

                        // id определения
                        m.DocumentId,

                        // сокр. наименование определения
                        m.Document.Name,

                        // id раздела перечня
                        m.Document.SectionId,

                        // сокр. наименование раздела перечня
                        m.Document.Section.Name,

                        // id филиала
                        m.Document.Section.FilialId,

                        // сокр. наименование филиала
                        m.Document.Section.Filial.Name, 

                        // филиал вопроса
                        m.FilialId,

                        // сокр. наименование филиала вопроса
                        m.Filial.Name, 

                        //признак наличия файла.
                        m.FileExtension,

                        //кем последний раз изменено
                        m.UserHasChanged,

                        //дата изменения.
                        m.DateOfChange,

                        // кол-во ответов
                        m.Answers.Count,   

                        // признак включения в модуль
                        m.Modules.Any(x=>x.ModuleId == moduleId)
                        
                    )


                ).ToListAsync();
            }
            catch
            {
                throw;
            }
        }
        
        #endregion
    }
}
