/*
 * Manages training modules, the link between a program and its module, and the ordered chains of
 * sequence test items inside a sequence task. Every read and write goes through _vUnitOfWork:
 * repositories expose queries and pending changes, and SaveAsync persists them, sometimes several
 * times within one method. Reads are projected to DTOs with ProjectTo and MapperConfiguration, and
 * most writes end by reloading through GetProgramModuleByModuleAsync, GetModuleByModuleIdAsync or
 * GetSequenceTestItemByParamsAsync. Sequence items form chains through PrevTestItemId and
 * NextTestItemId, each SequenceOption starts at a FirstTestItemId and points on through
 * NextTestItemId, and SequenceGraph rows join an option or answer to a next item. Adding and
 * deleting items must rewrite all three kinds of link together. Module updates and deletions are
 * also pushed to protocol storage and to the sequence service, depending on the module type.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading.Tasks;
using WE.Common.Options;
using WE.Common.Utils;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels;
using WE.Domain.Interfaces;
using WE.Services.Contracts;
using WE.Services.Contracts.Notifications;
using WE.Services.Contracts.Search;
using WE.Services.Contracts.Subscription;
using WE.Services.Contracts.Training;
using WE.Services.ICorporateReferenceInteraction.Interfaces;
using WE.Services.Interfaces.Business;
using WE.Services.IDMSInteraction.Interfaces;
using System;
using WE.Services.IPMSInteraction.Interfaces;
using WE.Services.ISCORMInteraction.Interfaces;
using WE.Services.IProtocolStorageInteraction.Interfaces;
using Microsoft.Extensions.Options;

#nullable enable

namespace WE.Services
{
    internal sealed partial class DesignerService : IDesignerService
    {
        #region get

        public async Task<ProgramModuleDto> GetProgramModuleAsync(Guid programModuleId)
        {
            // Resolves the module behind the given ProgramModule and then delegates to
            // GetProgramModuleByModuleAsync; SingleAsync throws when no row, or more than one,
            // matches the id.
            Guid moduleId =  await _vUnitOfWork.ProgramModuleRepository.GetAsQueryable()
                .Where(x => x.ProgramModuleId == programModuleId).Select(m=>m.ModuleId).SingleAsync();

            return await GetProgramModuleByModuleAsync(moduleId);
        }

        public async Task<ProgramModuleDto> GetProgramModuleByProgramAsync(Guid programId)
        {
            // If any ProgramModule already exists for the program, its projection is returned as
            // is; FirstOrDefault takes the first one if there are several.
            ProgramModuleDto programModuleExists = await _vUnitOfWork.ProgramModuleRepository
                .GetAsQueryable()
                .Where(x => x.ProgramId == programId)
                .ProjectTo<ProgramModuleDto>(MapperConfiguration)
                .FirstOrDefaultAsync();

            if (programModuleExists is not null)
                return programModuleExists;

            // Only reached when no ProgramModule row exists. Module and its questions are loaded
            // so Module.Status can be changed below; SingleAsync throws for an unknown program id.
            Program program = await _vUnitOfWork
                .ProgramRepository
                .GetAsQueryable()
                .Include(m => m.Module).ThenInclude(m => m.ModuleQuestions)
                .SingleAsync(p => p.ProgramId == programId);

            // The program may still carry a ProgramModuleId even though no row matched the query
            // above; in that case it delegates without creating anything.
            if (program.ProgramModuleId is not null)
                return await GetProgramModuleByModuleAsync(program.ProgramModuleId.Value);

            ProgramModule programModule = new()
            {
                ProgramId = programId,
                ModuleId = program.ModuleId
            };
            await _vUnitOfWork.ProgramModuleRepository.AddAsync(programModule);
            // The new ProgramModule is saved before its id is copied onto the program, so the copy
            // reads the id the row holds once stored.
            await _vUnitOfWork.SaveAsync();

            program.ProgramModuleId = programModule.ProgramModuleId;
            // Linking the module moves it to WaitingForPDP and stamps the program's UpdatedAt in
            // UTC.
            program.Module.Status = (int)ModuleStatus.MethodStatus.WaitingForPDP;
            program.UpdatedAt = DateTime.UtcNow;

            // The mail recipient is the single address GetUserEmailByRights returns for the
            // program's module.
            string userEmail = await GetUserEmailByRights(program.ModuleId);

            string[] toAddresses = new string[] { userEmail };
            string subject = "WorkflowUAT - Nuovo workflow disponibile";
            // The Italian mail text names the trainee only by surname.
            string body = $"Il tirocinante {program.TraineeSurname} ha concluso la frequenza su Sessione Pratica e Formazione Teorica, e il workflow si è concluso.\n";
            body += "\nE' possibile accedere al sistema e visualizzare il report.";
            // Cc is passed as null; the mail goes through _notificationService.AddMail before the
            // second save.
            _notificationService.AddMail(toAddresses, null, subject, body);

            // This second save persists the program link, the module status and the timestamp set
            // above.
            await _vUnitOfWork.SaveAsync();

            return await GetProgramModuleByModuleAsync(program.ModuleId);
        }

        public async Task<List<ModuleDto>> GetModulesByUserAsync(string userName)
        {
            // The group checks run in order and the first match wins, so a user in both the
            // non-clinical and clinical groups sees only NonClinical modules. The READ_ALL group
            // yields all three types.
            int[] moduleTypes;
            if (_corporateReferenceInteractionService.BelongsToAnyOrganizationGroups(userName, "ComID_WE_READ_ALL_MODULES"))
            {
                moduleTypes = new int[] { (int)ModuleType.ModuleTypeId.NonClinical, (int)ModuleType.ModuleTypeId.Clinical, (int)ModuleType.ModuleTypeId.Equivalence };
            }
            else if (_corporateReferenceInteractionService.BelongsToAnyOrganizationGroups(userName, "ComID_WE_READ_NONCLINICAL_MODULES"))
            {
                moduleTypes = new int[] { (int)ModuleType.ModuleTypeId.NonClinical };
            }
            else if (_corporateReferenceInteractionService.BelongsToAnyOrganizationGroups(userName, "ComID_WE_READ_CLINICAL_MODULES"))
            {
                moduleTypes = new int[] { (int)ModuleType.ModuleTypeId.Clinical };
            }
            else if (_corporateReferenceInteractionService.BelongsToAnyOrganizationGroups(userName, "ComID_WE_READ_EQCLINICAL_MODULES"))
            {
                moduleTypes = new int[] { (int)ModuleType.ModuleTypeId.Equivalence };
            }
            else
            {
                // A user in none of the four groups gets an empty list, and no query runs.
                return new List<ModuleDto>();
            }

            // Filters modules by the chosen type ids and projects each to ModuleDto.
            return await _vUnitOfWork.ModuleRepository
                .GetAsQueryable()
                .Where(x => moduleTypes.Contains(x.ModuleTypeId))
                .ProjectTo<ModuleDto>(MapperConfiguration)
                .ToListAsync();
        }
        #endregion

        #region add

        public async Task<ModuleDto> AddNewModuleAsync()
        {
            // A new module starts as NonClinical, with "system" as creator; it is saved and then
            // read back as a DTO.
            Module module = new()
            {
                ModuleId = Guid.NewGuid(),
                ModuleTypeId = (int)ModuleType.ModuleTypeId.NonClinical,
                CreatedUser = "system"
            };
            await _vUnitOfWork.ModuleRepository.AddAsync(module);
            await _vUnitOfWork.SaveAsync();
            return await GetModuleByModuleIdAsync(module.ModuleId);
        }

        /// <summary>
        /// Adds one draft test item per id in ids; each id must be a question or a document of the
        /// task's module. Exactly one anchor is required: sequenceOptionId names an empty option to
        /// fill, and sequenceTestItemId names an existing item whose task receives the new items.
        /// The method then relinks items, options and graphs and commits everything with one save.
        /// </summary>
        public async Task AddSequenceTestItemAsync(Guid? sequenceOptionId, Guid? sequenceTestItemId, Guid[] ids, string userName)
        {
            SequenceTestItem? testItemWithLastSequenceOrder;
            SequenceTask? sequenceTask;

            if (sequenceTestItemId is null)
            {
                // With neither id given the call is rejected with BadRequestException.
                if (sequenceOptionId is null)
                    throw new BadRequestException("Uno dei parametri SequenceOptionId o SequenceTestItemId è obbligatorio");

                // The option must not yet have a first item; a non-null FirstTestItem means it is
                // already filled, and the call fails.
                testItemWithLastSequenceOrder = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().Where(m => m.SequenceOptionId == sequenceOptionId).Select(m => m.FirstTestItem).SingleOrDefaultAsync();
                if (testItemWithLastSequenceOrder is not null)
                    throw new BadRequestException("La sequence option contiene già dei sequence test item");

                sequenceTask = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().Where(m => m.SequenceOptionId == sequenceOptionId).Select(m => m.SequenceTask).SingleOrDefaultAsync();
                if (sequenceTask is null)
                    throw new NotFoundException("SequenceTask associata alla SequenceOption non trovata");
            }
            else
            {
                // When an existing item anchors the call, its SequenceTaskId decides which task
                // the new items join.
                testItemWithLastSequenceOrder = await _vUnitOfWork.SequenceTestItemRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.TestItemId == sequenceTestItemId);
                if (testItemWithLastSequenceOrder is null)
                    throw new NotFoundException("SequenceTestItem non trovato");

                sequenceTask = await _vUnitOfWork.SequenceTaskRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.SequenceTaskId == testItemWithLastSequenceOrder.SequenceTaskId);
                if (sequenceTask is null)
                    throw new NotFoundException("SequenceTask non trovata");
            }

            // The module is needed for its ModuleTypeId, which decides below whether options or
            // formula links are built.
            var module = await _vUnitOfWork.ModuleRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.ModuleId == sequenceTask.ModuleId);
            if (module is null)
                throw new NotFoundException("Module non trovato");

            // Only questions and documents of this module whose ids appear in ids are loaded; an
            // id that matches neither makes the Single call inside the loop throw.
            var moduleQuestions = await _vUnitOfWork.ModuleQuestionRepository.GetAsQueryable().Where(m => m.ModuleId == sequenceTask.ModuleId && ids.Contains(m.QuestionId)).ToListAsync();
            var moduleDocuments = await _vUnitOfWork.ModuleDocumentRepository.GetAsQueryable().Where(m => m.ModuleId == sequenceTask.ModuleId && ids.Contains(m.DocumentId)).ToListAsync();

            Guid? anchorTestItemId = testItemWithLastSequenceOrder?.TestItemId;
            // Working set for relinking: every item already in the task plus the anchor. New items
            // are added to this list in memory, not reloaded.
            List<SequenceTestItem>? sequenceTestItems = await _vUnitOfWork.SequenceTestItemRepository.GetAsQueryable().Where(m => m.SequenceTaskId == sequenceTask.SequenceTaskId || m.TestItemId == anchorTestItemId).ToListAsync();
            List<SequenceOption> sequenceOptions = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().Where(m => m.SequenceTaskId == sequenceTask.SequenceTaskId).ToListAsync();
            List<SequenceGraph> sequenceGraphs = await _vUnitOfWork.SequenceGraphRepository.GetAsQueryable().Where(m => m.SequenceTaskId == sequenceTask.SequenceTaskId).ToListAsync();

            // Each new item starts as Draft with TestItemSelection 2 and a fresh id; the per-id
            // branches then set its type and references.
            foreach (Guid id in ids)
            {
                SequenceTestItem testItem = new()
                {
                    ModuleId = sequenceTask.ModuleId,
                    SequenceTaskId = sequenceTask.SequenceTaskId,
                    TestItemId = Guid.NewGuid(),
                    TestItemStatus = (int)SequenceTestItem.SequenceTestItemStatus.Draft,
                    TestItemSelection = 2,
                };

                var moduleQuestion = moduleQuestions.SingleOrDefault(m => m.QuestionId == id);
                // A question id produces a Question item and a new SequenceAnswer. The item and
                // the answer reference each other through SequenceAnswerId and TestItemId.
                if (moduleQuestion is not null)
                {
                    testItem.TestItemType = (int)SequenceTestItem.SequenceTestItemType.Question;
                    testItem.DocumentId = moduleQuestion.DocumentId;
                    testItem.QuestionId = moduleQuestion.QuestionId;

                    SequenceAnswer answer = new()
                    {
                        SequenceAnswerId = Guid.NewGuid(),
                        ModuleId = module.ModuleId,
                        DocumentId = moduleQuestion.DocumentId,
                        QuestionId = moduleQuestion.QuestionId,
                        SequenceTaskId = sequenceTask.SequenceTaskId,
                        TestItemId = testItem.TestItemId,
                        UserInsert = userName,
                        DateInsert = DateTime.UtcNow
                    };

                    testItem.SequenceAnswerId = answer.SequenceAnswerId;
                    await _vUnitOfWork.SequenceTestItemRepository.AddAsync(testItem);
                    await _vUnitOfWork.SequenceAnswerRepository.AddAsync(answer);
                }
                else
                {
                    // Any id that is not a module question must match exactly one module document,
                    // which produces a ReadDocument item with no answer.
                    var moduleDocument = moduleDocuments.Single(m => m.DocumentId == id);

                    testItem.TestItemType = (int)SequenceTestItem.SequenceTestItemType.ReadDocument;
                    testItem.DocumentId = moduleDocument.DocumentId;

                    await _vUnitOfWork.SequenceTestItemRepository.AddAsync(testItem);
                }

                // The branch decides where the new item goes: with an option anchor it joins the
                // chain list; otherwise a non-formula module gives it its own new option, and a
                // formula module adds it to the chain list.
                if (sequenceOptionId is not null)
                {
                    sequenceTestItems.Add(testItem);
                }
                else if (module.ModuleTypeId != (int)ModuleType.ModuleTypeId.SequenceFormula)
                {
                    // Each item added this way opens its own SequenceOption with FirstTestItemId
                    // set to the item. The option is added to the in-memory list as well, so the
                    // lookups below can find it.
                    SequenceOption option = new()
                    {
                        SequenceOptionId = Guid.NewGuid(),
                        ModuleId = sequenceTask.ModuleId,
                        SequenceTaskId = sequenceTask.SequenceTaskId,
                        FirstTestItemId = testItem.TestItemId,

                        DataCreazione = DateTime.UtcNow,
                        UtenteCreazione = userName,
                    };

                    await _vUnitOfWork.SequenceOptionRepository.AddAsync(option);
                    sequenceOptions.Add(option);
                }
                else
                {
                    // Counts stored items carrying the new item's id; a non-zero count rejects the
                    // call, otherwise the item joins the chain list.
                    int totalTestItemsForModuleCondFormula = await _vUnitOfWork.SequenceTestItemRepository.GetAsQueryable().CountAsync(m => m.TestItemId == testItem.TestItemId);
                    if (totalTestItemsForModuleCondFormula > 0)
                        throw new BadRequestException("Non è possibile aggiungere più di un elemento in una formula senza condizione");
                    else
                        sequenceTestItems.Add(testItem);
                }
            }

            int tot = sequenceTestItems.Count;
            // Relinking only happens when the working list holds at least two items.
            if (tot > 1)
            {
                if (sequenceOptionId is not null)
                {
                    // With an option anchor, the option's NextTestItemId is first copied from the
                    // NextTestItemId of its first item in the list.
                    var option = sequenceOptions.Single(m => m.SequenceOptionId == sequenceOptionId);
                    option.NextTestItemId = sequenceTestItems.Single(m => m.TestItemId == option.FirstTestItemId).NextTestItemId;
                }

                // Every item is linked to the item right after it in the list, so n items produce
                // n-1 links. Each item must already own an option, or Single throws.
                for (int i = 0; i < tot; i++)
                {
                    SequenceTestItem firstTestItem = sequenceTestItems[i];
                    SequenceOption cond = sequenceOptions.Single(m => m.FirstTestItemId == firstTestItem.TestItemId);

                    // The bounds j > i and j <= i + 1 allow exactly one pass, with j = i + 1, and
                    // none for the last item. Example with items A, B, C: i=0 links A to B, i=1
                    // links B to C, i=2 only looks up C's option.
                    for (int j = i + 1; j < tot && j <= i + 1; j++)
                    {
                        SequenceTestItem textItemLink = sequenceTestItems[j];
                        // The option points at the next item in the list.
                        cond.NextTestItemId = textItemLink.TestItemId;

                        // Direct Prev/Next links between the two items are cleared, so the link is
                        // held only by the option, or by the graph created below.
                        firstTestItem.NextTestItemId = null;
                        textItemLink.PrevTestItemId = null;

                        if (module.ModuleTypeId == (int)ModuleType.ModuleTypeId.SequenceFormula)
                        {
                            // In a formula module each link gets a new option starting at the
                            // later item; cond is reassigned to this new option.
                            cond = new SequenceOption
                            {
                                SequenceOptionId = Guid.NewGuid(),
                                ModuleId = sequenceTask.ModuleId,
                                SequenceTaskId = sequenceTask.SequenceTaskId,
                                FirstTestItemId = textItemLink.TestItemId,
                                DataCreazione = DateTime.UtcNow,
                                UtenteCreazione = userName,
                            };

                            await _vUnitOfWork.SequenceOptionRepository.AddAsync(cond);
                            sequenceOptions.Add(cond);
                        }
                        else
                        {
                            // Outside formula modules the link is a SequenceGraph. It joins cond
                            // and item i's answer to item j, and item i's SequenceAnswerId is null
                            // for a read-document item.
                            SequenceGraph graph = new()
                            {
                                SequenceGraphId = Guid.NewGuid(),
                                ModuleId = sequenceTask.ModuleId,
                                SequenceTaskId = sequenceTask.SequenceTaskId,
                                SequenceOptionId = cond.SequenceOptionId,
                                SequenceAnswerId = firstTestItem.SequenceAnswerId,
                                NextTestItemId = textItemLink.TestItemId,
                                DateInsert = DateTime.UtcNow,
                                UserInsert = userName
                            };

                            await _vUnitOfWork.SequenceGraphRepository.AddAsync(graph);
                            sequenceGraphs.Add(graph);
                        }
                    }
                }
            }
            else if (tot == 1)
            {
                // With exactly one item there is nothing to chain, so any link that pointed onward
                // from it is cleared.
                SequenceTestItem testItem = sequenceTestItems[0];
                // If the item opens an option, that option simply loses its NextTestItemId.
                SequenceOption? option = sequenceOptions.SingleOrDefault(m => m.FirstTestItemId == testItem.TestItemId);
                if (option is not null)
                    option.NextTestItemId = null;
                else
                {
                    // Otherwise the item may be the target of a graph. The graph is deleted, the
                    // item that names this one as its predecessor loses that link, and the option
                    // whose graphs point here is deleted.
                    SequenceGraph? graph = sequenceGraphs.SingleOrDefault(m => m.NextTestItemId == testItem.TestItemId);
                    if (graph is not null)
                    {
                        _vUnitOfWork.SequenceGraphRepository.Delete(graph);

                        SequenceTestItem nextTestItem = sequenceTestItems.Single(m => m.PrevTestItemId == testItem.TestItemId);
                        nextTestItem.PrevTestItemId = null;
                        testItem.NextTestItemId = null;

                        // This lookup reads each option's SequenceGraphs collection from memory
                        // and requires exactly one match.
                        SequenceOption nextOption = sequenceOptions.Single(m => m.SequenceGraphs.Any(n => n.NextTestItemId == testItem.TestItemId));
                        _vUnitOfWork.SequenceOptionRepository.Delete(nextOption);
                    }

                }
            }
            // The task's UpdatedAt is stamped; the SaveAsync that follows is the method's only
            // save, and it persists every addition and link change made above.
            sequenceTask.UpdatedAt = DateTime.UtcNow;

            await _vUnitOfWork.SaveAsync();
        }
        #endregion Add

        #region update

#nullable restore

        /// <summary>
        /// Overwrites the module's editable fields from the DTO and saves. It then registers
        /// protocols and syncs the sequence service according to the module's new ModuleTypeId, and
        /// returns the reloaded module. SingleAsync throws for an unknown ModuleId.
        /// </summary>
        public async Task<ModuleDto> UpdateModuleAsync(ModuleDto moduleDto)
        {
            Module moduleExists = await _vUnitOfWork.ModuleRepository
                .GetAsQueryable()
                .SingleAsync(x => x.ModuleId == moduleDto.ModuleId);
            moduleExists.ModuleTypeId = moduleDto.ModuleTypeId;
            moduleExists.MedicinalProductName = moduleDto.MedicinalProductName;
            moduleExists.FrameworkProduct = moduleDto.FrameworkProduct;
            moduleExists.ActiveSubstanceName = moduleDto.ActiveSubstanceName;
            moduleExists.AtcvetCode = moduleDto.AtcvetCode;
            moduleExists.InnCommonName = moduleDto.InnCommonName;
            moduleExists.Specie = moduleDto.Specie;
            moduleExists.TargetAnimalCategory = moduleDto.TargetAnimalCategory;
            moduleExists.MethodApplicationId = moduleDto.MethodApplicationId;
            moduleExists.PharmaceuticalForm = moduleDto.PharmaceuticalForm;
            moduleExists.MoaId = moduleDto.MoaId;
            moduleExists.BrandExtentName = moduleDto.BrandExtentName;
            moduleExists.CountryExtentCode = moduleDto.CountryExtentCode;
            moduleExists.ProcedureTypeCode = moduleDto.ProcedureTypeCode;
            moduleExists.CaseNumber = moduleDto.CaseNumber;
            moduleExists.TrainingProgram = moduleDto.TrainingProgram;
            moduleExists.GroupType = moduleDto.GroupType;
            moduleExists.ModuleProtocolCode = moduleDto.ModuleProtocolCode;
            moduleExists.AdministrativeProcedure = moduleDto.AdministrativeProcedure;
            _vUnitOfWork.ModuleRepository.Update(moduleExists);
            await _vUnitOfWork.SaveAsync();

            // Reloads the module with its questions after the save; the protocol calls below use
            // its ModuleId and ModuleProtocolCode.
            Module module = await _vUnitOfWork
                .ModuleRepository
                .GetAsQueryable()
                .Include(x => x.ModuleQuestions)
                .SingleOrDefaultAsync(x => x.ModuleId == moduleDto.ModuleId);



            // The switch uses the type just written from the DTO. NonClinical, Clinical and
            // Equivalence all register the protocol code with moduleDto.ModuleType; the other
            // types skip protocol storage.
            switch (moduleExists.ModuleTypeId)
            {
                case (int)ModuleType.ModuleTypeId.NonClinical:
                case (int)ModuleType.ModuleTypeId.Clinical:
                    await _vProtocolStorageInteractionService.AddProtocolIfNotExist(module.ModuleId, module.ModuleProtocolCode, moduleDto.ModuleType);
                    break;
                case (int)ModuleType.ModuleTypeId.Equivalence:
                    await _vProtocolStorageInteractionService.AddProtocolIfNotExist(module.ModuleId, module.ModuleProtocolCode, moduleDto.ModuleType);

                    // Searches this module's questions for the bioequivalence protocol question;
                    // the first match is synced with the protocol code.
                    var question = await _vUnitOfWork.ModuleQuestionRepository.GetAsQueryable()
                       .FirstOrDefaultAsync(m => m.ModuleId == module.ModuleId && (m.Code.ToLower().Contains("protocollo bioequivalenza") || m.Question.ToLower().Contains("protocollo bioequivalenza") || m.Code == "PROTODOCC"));

                    // An Equivalence module without a matching question skips the answer sync.
                    if (question is null)
                        break;

                    // The question's DirectAnswer follows the module's protocol code: a blank or
                    // whitespace code clears it, and any other code replaces it when it differs. A
                    // save happens only when the value changes.
                    if (string.IsNullOrWhiteSpace(module.ModuleProtocolCode))
                    {
                        if (question.DirectAnswer is not null)
                        {
                            question.DirectAnswer = null;
                            question.UpdatedAt = DateTime.Now;
                            await _vUnitOfWork.SaveAsync();
                        }
                    }
                    else if (question.DirectAnswer != module.ModuleProtocolCode)
                    {
                        question.DirectAnswer = module.ModuleProtocolCode;
                        question.UpdatedAt = DateTime.Now;
                        await _vUnitOfWork.SaveAsync();
                    }
                    break;
                default:
                    break;
            }

            // Only SequenceCondition modules are sent to the sequence service: an update when a
            // SequenceTask already exists for the module, an insert otherwise.
            switch (moduleExists.ModuleTypeId)
            {
                case (int)ModuleType.ModuleTypeId.SequenceCondition:
                    if (_vUnitOfWork.SequenceTaskRepository.Any(m => m.ModuleId == moduleExists.ModuleId))
                        await _idmsInteractionService.UpdateSequenceIfExistAsync(moduleExists.ModuleId);
                    else
                        await _idmsInteractionService.InsertSequenceAsync(moduleExists.ModuleId);
                    break;
                default:
                    break;
            }

            return await GetModuleByModuleIdAsync(module.ModuleId);
        }

        /// <summary>
        /// Toggles a module between condition and formula by shifting ModuleTypeId: one up when it
        /// is SequenceCondition, one down for any other value. The returned label tells whether the
        /// new value equals SequenceCondition.
        /// </summary>
        public async Task<string> ChangeSequenceCondTypeAsync(Guid moduleId)
        {
            var module = await _vUnitOfWork.ModuleRepository.GetAsQueryable().SingleAsync(m => m.ModuleId == moduleId);
            // Example: a SequenceCondition module moves one step up and the method returns
            // "Formula"; a module one step above it moves back and returns "Condizione". No other
            // type is checked, so any other value is also lowered by one.
            module.ModuleTypeId += module.ModuleTypeId == (int)ModuleType.ModuleTypeId.SequenceCondition ? 1 : -1;
            module.UpdatedAt = DateTime.UtcNow;
            await _vUnitOfWork.SaveAsync();

            return module.ModuleTypeId == (int)ModuleType.ModuleTypeId.SequenceCondition ? "Condizione" : "Formula";
        }

        /// <summary>
        /// Updates one draft item's selection and, for question items, either turns the item into a
        /// reading or updates its options' ranges. The item is then reset to draft and saved, and
        /// the first item DTO of its task is returned.
        /// </summary>
        public async Task<SequenceTestItemDto> UpdateSequenceTestItemAsync(SequenceTestItemDto sequenceTestItemDto, Guid userId)
        {
            SequenceTestItem testItem = await _vUnitOfWork.SequenceTestItemRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.TestItemId == sequenceTestItemDto.SequenceTestItemId);
            if (testItem is null)
                throw new NotFoundException("SequenceTestItem non trovato");

            // Items that are not in Draft are refused with a plain Exception whose message
            // includes the status description.
            if (testItem.TestItemStatus != (int)SequenceTestItem.SequenceTestItemStatus.Draft)
                throw new Exception($"Lo stato del SequenceTestItem è {((SequenceTestItem.SequenceTestItemStatus)testItem.TestItemStatus).GetEnumDescription()}, non è possibile effettuare l'aggiornamento");

            var sequenceTask = await _vUnitOfWork.SequenceTaskRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.SequenceTaskId == testItem.SequenceTaskId);
            if (sequenceTask is null)
                throw new NotFoundException("SequenceTask non trovata");

            testItem.TestItemSelection = sequenceTestItemDto.SequenceTestItemSelection;

            // Type and range changes apply only to items that hold a QuestionId, and only when the
            // DTO states a type.
            if (testItem.QuestionId is not null && sequenceTestItemDto.SequenceTestItemType is not null)
            {
                if (sequenceTestItemDto.SequenceTestItemType == (int)SequenceTestItem.SequenceTestItemType.ReadDocument)
                {
                    testItem.TestItemType = (int)SequenceTestItem.SequenceTestItemType.ReadDocument;

                    // Switching a question to a reading removes this item's answer.
                    var sequenceAnswer = await _vUnitOfWork.SequenceAnswerRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.TestItemId == testItem.TestItemId);
                    if (sequenceAnswer is not null)
                    {
                        // The answer link on the item is cleared before the answer is deleted.
                        testItem.SequenceAnswerId = null;
                        _vUnitOfWork.SequenceAnswerRepository.Delete(sequenceAnswer);
                    }

                    // Graphs that carried the removed answer are detached: all graphs of the given
                    // option, or else the single graph named by SequenceGraphId. Neither is
                    // touched when the DTO names neither.
                    if (sequenceTestItemDto.SequenceOptionId is not null)
                    {
                        var graphs = await _vUnitOfWork.SequenceGraphRepository.GetAsQueryable().Where(m => m.SequenceOptionId == sequenceTestItemDto.SequenceOptionId).ToListAsync();
                        foreach (SequenceGraph graph in graphs)
                        {
                            graph.SequenceAnswerId = null;
                        }
                    }
                    else if (sequenceTestItemDto.SequenceGraphId is not null)
                    {
                        var graph = await _vUnitOfWork.SequenceGraphRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.SequenceGraphId == sequenceTestItemDto.SequenceGraphId);
                        if (graph is not null)
                            graph.SequenceAnswerId = null;
                    }
                }
                else
                {
                    // Any other type leaves TestItemType unchanged and copies MinValue and
                    // MaxValue onto every option starting at this item; the values become null
                    // when the DTO has no SequenceOption.
                    var options = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().Where(m => m.FirstTestItemId == testItem.TestItemId).ToListAsync();
                    foreach (SequenceOption option in options)
                    {
                        option.MinValue = sequenceTestItemDto.SequenceOption?.MinValue;
                        option.MaxValue = sequenceTestItemDto.SequenceOption?.MaxValue;
                    }
                }
            }

            testItem.TestItemStatus = (int)SequenceTask.SequenceTaskStatus.Draft;
            testItem.UpdatedAt = DateTime.UtcNow;
            testItem.UserUpdate = userId;
            await _vUnitOfWork.SaveAsync();

            // Indexing [0] throws ArgumentOutOfRangeException if the task yields no item DTOs.
            var testItems = await GetSequenceTestItemByParamsAsync(null, null, sequenceTask.SequenceTaskId);
            return testItems[0];
        }
#endregion

#region delete
        /// <summary>
        /// Soft-deletes a module by setting IsDelete; an unknown id returns silently, and a module
        /// linked to any ProgramModule is refused.
        /// </summary>
        public async Task DeleteModuleAsync(Guid moduleId)
        {
            Module moduleExists = await _vUnitOfWork.ModuleRepository
                .GetAsQueryable()
                .SingleOrDefaultAsync(x => x.ModuleId == moduleId);

            if (moduleExists is null)
                return;

            if (_vUnitOfWork.ProgramModuleRepository.Any(m => m.ModuleId == moduleId))
                throw new BadRequestException($"Il modulo non può essere cancellato in quanto è presente un programma associato");

            moduleExists.IsDelete = true;
            _vUnitOfWork.ModuleRepository.Update(moduleExists);
            await _vUnitOfWork.SaveAsync();


            // After the soft delete is saved, SequenceCondition modules are also removed from the
            // sequence service; other types need nothing more.
            switch (moduleExists.ModuleTypeId)
            {
                case (int)ModuleType.ModuleTypeId.SequenceCondition:
                    await _idmsInteractionService.DeleteSequenceAsync(moduleExists.ModuleId);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Removes one test item and repairs the links around it. The repair depends on where the
        /// item sits: at the head (no PrevTestItemId), at the tail (no NextTestItemId), or in the
        /// middle. Changes are saved, and the first item DTO of the task is returned, or an empty
        /// DTO if the task is marked deleted.
        /// </summary>
        public async Task<SequenceTestItemDto> DeleteSequenceTestItemAsync(Guid sequenceTestItemId)
        {
            SequenceTestItem testItem = await _vUnitOfWork.SequenceTestItemRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.TestItemId == sequenceTestItemId);
            if (testItem is null)
                throw new NotFoundException("SequenceTestItem non trovato");

            SequenceTestItem newFirstTestItem;
            SequenceOption? option;
            if (testItem.PrevTestItemId is null)
            {
                // At the head, the item either opens an option, or it is reached only through a
                // graph (the else branch).
                option = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.FirstTestItemId == testItem.TestItemId);
                if (option is not null)
                {
                    // The item after the head is promoted: the option skips to that item's
                    // successor. Example: an option over A→B→C, deleting A, ends with First=B and
                    // Next=C.
                    newFirstTestItem = await _vUnitOfWork.SequenceTestItemRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.TestItemId == option.NextTestItemId);
                    if (newFirstTestItem is not null)
                    {
                        option.NextTestItemId = newFirstTestItem.NextTestItemId;
                        // Before the first save, the option's first item is pointed away from the
                        // item being deleted; after that save it is set to the promoted item.
                        option.FirstTestItemId = option.NextTestItemId ?? Guid.Empty;
                        _vUnitOfWork.SequenceTestItemRepository.Delete(testItem);
                        await _vUnitOfWork.SaveAsync();
                        option.FirstTestItemId = newFirstTestItem.TestItemId;
                        newFirstTestItem.PrevTestItemId = null;
                    }
                    else
                    {
                        _vUnitOfWork.SequenceTestItemRepository.Delete(testItem);
                        option.NextTestItemId = null;
                    }
                    await _vUnitOfWork.SaveAsync();

                    // An option left with no next item is deleted. Example: an option over A→B,
                    // deleting A, ends with Next=null and is removed.
                    if (option.NextTestItemId is null)
                        _vUnitOfWork.SequenceOptionRepository.Delete(option);
                }
                else
                {
                    _vUnitOfWork.SequenceTestItemRepository.Delete(testItem);
                    // A head item with no option of its own must be the target of exactly one
                    // option's graph; that option is deleted with the item.
                    option = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().SingleAsync(m => m.SequenceGraphs.Any(n => n.NextTestItemId == testItem.TestItemId));
                    _vUnitOfWork.SequenceOptionRepository.Delete(option);
                }
            }
            else if (testItem.NextTestItemId is null)
            {
                // At the tail, when an option ends at this item, its NextTestItemId is cleared.
                option = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.NextTestItemId == testItem.TestItemId);
                if (option is not null)
                    option.NextTestItemId = null;
                else
                {
                    // Otherwise the tail is reached through item links. The predecessor in the
                    // same task must be the single item pointing to it, or Single throws.
                    var itemSequenceTask = await _vUnitOfWork.SequenceTaskRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.SequenceTaskId == testItem.SequenceTaskId);
                    if (itemSequenceTask is not null)
                    {
                        var items = await _vUnitOfWork.SequenceTestItemRepository.GetAsQueryable().Where(m => m.SequenceTaskId == itemSequenceTask.SequenceTaskId).ToListAsync();
                        var item = items.Single(m => m.NextTestItemId == testItem.TestItemId);
                        // The predecessor becomes the new tail; this drops its forward link to
                        // the removed tail item.
                        item.NextTestItemId = null;
                    }

                    // A graph that targeted the removed tail keeps existing with its
                    // NextTestItemId cleared.
                    var graph = await _vUnitOfWork.SequenceGraphRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.NextTestItemId == testItem.TestItemId);
                    if (graph is not null)
                        graph.NextTestItemId = null;

                    _vUnitOfWork.SequenceTestItemRepository.Delete(testItem);
                }
            }
            else
            {
                // A middle item must be the target of a graph; that graph is deleted, and if no
                // graph is found the deletion fails with NotFoundException.
                SequenceGraph graph = await _vUnitOfWork.SequenceGraphRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.NextTestItemId == testItem.TestItemId);
                if (graph is null)
                    throw new NotFoundException("Il SequenceGraph non è stato trovato");
                else
                    _vUnitOfWork.SequenceGraphRepository.Delete(graph);

                // If the middle item also opens an option, its successor becomes a new head with
                // no predecessor. The option starting at that successor is deleted, along with
                // this item's option and the item itself.
                option = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().SingleOrDefaultAsync(m => m.FirstTestItemId == testItem.TestItemId);
                if (option is not null)
                {
                    if (testItem.NextTestItemId is not null)
                    {
                        newFirstTestItem = await _vUnitOfWork.SequenceTestItemRepository.GetAsQueryable().SingleAsync(m => m.TestItemId == testItem.NextTestItemId);
                        newFirstTestItem.PrevTestItemId = null;

                        SequenceOption newFirstOption = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().SingleAsync(m => m.FirstTestItemId == newFirstTestItem.TestItemId);
                        _vUnitOfWork.SequenceOptionRepository.Delete(newFirstOption);
                    }

                    _vUnitOfWork.SequenceOptionRepository.Delete(option);
                    _vUnitOfWork.SequenceTestItemRepository.Delete(testItem);
                }
                else
                {
                    // Otherwise an option must end at this item. The item is spliced out: the
                    // successor's predecessor becomes this item's predecessor, and the option's
                    // NextTestItemId moves on to the successor. Example: with A→B→C and the option
                    // ending at B, deleting B gives C.Prev=A and option Next=C.
                    option = await _vUnitOfWork.SequenceOptionRepository.GetAsQueryable().SingleAsync(m => m.NextTestItemId == testItem.TestItemId);
                    if (testItem.NextTestItemId is not null)
                    {
                        FormattableString sql = $"UPDATE SEQUENCE_TEST_ITEM SET PREV_TEST_ITEM_ID = {testItem.PrevTestItemId} WHERE TEST_ITEM_ID = {testItem.NextTestItemId}";
                        // The successor's PREV_TEST_ITEM_ID is rewritten with interpolated SQL,
                        // which runs immediately instead of waiting for the SaveAsync below.
                        await _vUnitOfWork.RawQueryInterpolatedAsync(sql);
                    }
                    _vUnitOfWork.SequenceTestItemRepository.Delete(testItem);
                    option.NextTestItemId = testItem.NextTestItemId;
                }
            }
            // One save persists the deletions and link changes of whichever branch ran.
            await _vUnitOfWork.SaveAsync();

            var sequenceTask = await _vUnitOfWork.SequenceTaskRepository.GetAsQueryable().SingleAsync(m => m.SequenceTaskId == testItem.SequenceTaskId);
            // A task already marked deleted returns an empty DTO instead of reloading items.
            if (sequenceTask.IsDeleted)
                return new SequenceTestItemDto();

            var testItemDto = await GetSequenceTestItemByParamsAsync(null, null, sequenceTask.SequenceTaskId);
            return testItemDto[0];
        }
        #endregion
    }
}
