/*
 * Declares every AutoMapper type map the services use to convert between domain entities, query
 * result types and the DTOs they return or accept. Nearly every map ends in ReverseMap, so one
 * line registers both directions. Members are paired by AutoMapper's name conventions, so matching
 * property names is what moves data across; a member with no counterpart is left at its default.
 * Some source types map to several DTOs, and some DTOs map from several sources: the destination
 * type the caller asks for picks the map. The single one-way map at the end also excludes a
 * member.
 */
using AutoMapper;
using WE.Domain.Core.Entities;
using WE.Domain.Core.Entities.Logging;
using WE.Domain.Core.Entities.Settings;
using WE.Domain.Core.QueryModels;
using WE.Services.Contracts;
using WE.Services.Contracts.Logging;
using WE.Services.Contracts.Settings;

namespace WE.Services.Mapper
{
    public class ServiceMapperProfile : Profile
    {
        public ServiceMapperProfile()
        {
            // ReverseMap also registers AlertTemplateDto to AlertTemplate, so this one line covers
            // reading and saving.
            CreateMap<AlertTemplate, AlertTemplateDto>().ReverseMap();
            CreateMap<AlertTemplate, AlertTemplateDto>().ReverseMap();
            
            CreateMap<QmUserAlert, UserAlertDto>().ReverseMap();
            CreateMap<QmUserAlertTable, UserAlertTableDto>().ReverseMap();
            CreateMap<QmUserSubscriptionEvent, UserSubscriptionEventDto>().ReverseMap();
            CreateMap<QmUserSubscriptionCategory, UserSubscriptionCategoryDto>().ReverseMap();

            CreateMap<SystemLog, SystemLogDto>().ReverseMap();
            CreateMap<SessionLog, SessionLogDto>().ReverseMap();
            CreateMap<InteractionLog, InteractionLogDto>().ReverseMap();

            // The type names differ, but only member names matter: each property of
            // AssemblyGlobalConfigDto is filled from the ApiSetting property with the same name.
            CreateMap<ApiSetting, AssemblyGlobalConfigDto>().ReverseMap();

            CreateMap<QmName, NameDto>().ReverseMap();
            CreateMap<QmName, TextDto>().ReverseMap();
            // QmSetting feeds three separate DTOs; each receives only the members it shares by
            // name with QmSetting, and mapping any of them back fills only those members.
            CreateMap<QmSetting, GeneralSettingDto>().ReverseMap();
            CreateMap<QmSetting, StorageSettingDto>().ReverseMap();
            CreateMap<QmSetting, QuestionOnUpdatingAlertSettingDto>().ReverseMap();
            // The same holds for QmInteractionSetting, which maps to five config DTOs, each taking
            // only the members whose names it shares.
            CreateMap<QmInteractionSetting, DebConfigDto>().ReverseMap();
            CreateMap<QmInteractionSetting, SmtpConfigDto>().ReverseMap();
            CreateMap<QmInteractionSetting, RspConfigDto>().ReverseMap();
            CreateMap<QmInteractionSetting, CsZupConfigDto>().ReverseMap();
            CreateMap<QmInteractionSetting, DirectoryServiceConfigDto>().ReverseMap();


            CreateMap<QmFilial, FilialDto>().ReverseMap();
            CreateMap<QmDepartment, DepartmentDto>().ReverseMap();
            CreateMap<QmDepartmentTable, DepartmentTableDto>().ReverseMap();
            CreateMap<QmPost, PostDto>().ReverseMap();
            CreateMap<QmPostTable, PostTableDto>().ReverseMap();
            // UserProfileDto maps from both User and QmUserProfile; in reverse the requested
            // destination type decides which map is used.
            CreateMap<User, UserProfileDto>().ReverseMap();
            CreateMap<QmUserProfile, UserProfileDto>().ReverseMap();
            CreateMap<QmUserProfile, UserProfileSecurityDto>().ReverseMap();
            CreateMap<QmGroup, GroupDto>().ReverseMap();
            CreateMap<QmGroupTable, GroupTableDto>().ReverseMap();
            CreateMap<QmGroupCourse, GroupCourseDto>().ReverseMap();
            CreateMap<QmGroupCourseTable, GroupCourseTableDto>().ReverseMap();
            CreateMap<GroupMember, GroupMemberDto>().ReverseMap();
            CreateMap<QmGroupMember, GroupMemberTableDto>().ReverseMap();
            CreateMap<QmUserGroupTable, UserGroupTableDto>().ReverseMap();

            CreateMap<Section, SectionDto>().ReverseMap();
            CreateMap<QmSection, SectionDto>().ReverseMap();
            CreateMap<QmSectionTable, SectionTableDto>().ReverseMap();
            CreateMap<QmSectionWithDocumentsReport, SectionWithDocumentsDto>().ReverseMap();
            // Maps for the nested types let AutoMapper convert members of these types, including
            // collection elements, when it maps the outer report; without them such members cannot
            // be mapped.
            CreateMap<QmSectionWithDocumentsReport.QmDocument, SectionWithDocumentsDto.DocumentDto>().ReverseMap();

            CreateMap<Document, DocumentDto>().ReverseMap();
            CreateMap<QmDocument, DocumentDto>().ReverseMap();
            CreateMap<QmDocumentTable, DocumentTableDto>().ReverseMap();
            CreateMap<QmModuleTheoryComponent, DocumentTrainingDto>().ReverseMap();
            CreateMap<QmDocumentWithQuestionOnUpdateReport, DocumentWithQuestionOnUpdateDto>().ReverseMap();
            // Declaring the nested map before its parent is not required, since AutoMapper
            // resolves all maps when the configuration is built.
            CreateMap<QmDocumentUsedInModulesReport.QmDocumentModule, DocumentUsedInModulesDto.DocumentModuleDto>()
                .ReverseMap();
            CreateMap<QmDocumentUsedInModulesReport, DocumentUsedInModulesDto>().ReverseMap();
            CreateMap<QmDocumentFile, DocumentFileDto>().ReverseMap();

            CreateMap<Answer, AnswerDto>().ReverseMap();
            CreateMap<QmAnswer, AnswerTestDataDto>().ReverseMap();

            CreateMap<Question, QuestionDto>().ReverseMap();
            CreateMap<QmQuestion, QuestionDto>().ReverseMap();
            CreateMap<QmQuestionTable, QuestionTableDto>().ReverseMap();
            // Here the DTO is written first, but ReverseMap still registers both directions, so
            // the order only decides which side later ForMember settings would apply to.
            CreateMap<QuestionTestDataDto, QmQuestionExtended>().ReverseMap();
            CreateMap<ModuleQuestionDto, QmModuleQuestion>().ReverseMap();

            CreateMap<SequenceTask, SequenceTaskDto>().ReverseMap();
            CreateMap<QmSequenceTask, SequenceTaskDto>().ReverseMap();
            CreateMap<QmSequenceTaskTable, SequenceTaskTableDto>().ReverseMap();
            CreateMap<QmSequenceTestItem, SequenceTestItemDto>().ReverseMap();
            CreateMap<QmSequenceTestItemTable, SequenceTestItemTableDto>().ReverseMap();
            CreateMap<QmSequenceAnswer, SequenceAnswerDto>().ReverseMap();
            CreateMap<QmSequenceOption, SequenceOptionDto>().ReverseMap();
            CreateMap<QmSequenceGraph, SequenceGraphDto>().ReverseMap();

            CreateMap<ProgrammableTask, ProgrammableTaskDto>().ReverseMap();
            CreateMap<QmProgrammableTask, ProgrammableTaskDto>().ReverseMap();
            CreateMap<QmProgrammableTaskExtended, ProgrammableTaskDto>().ReverseMap();
            CreateMap<QmProgrammableTaskTable, ProgrammableTaskTableDto>().ReverseMap();
            CreateMap<QmProgrammableOption, ProgrammableOptionDto>().ReverseMap();
            CreateMap<QmProgrammableOptionTable, ProgrammableOptionTableDto>().ReverseMap();
            CreateMap<ProgrammableVariableDto, ProgrammableVariable>().ReverseMap();

            CreateMap<Training, TrainingDto>().ReverseMap();
            CreateMap<QmTraining, TrainingDto>().ReverseMap();
            CreateMap<QmTrainingTable, TrainingTableDto>().ReverseMap();
            CreateMap<QmTrainingAdditionalMenu, TrainingAdditionalMenuDto>().ReverseMap();
            CreateMap<QmTrainingOption, TrainingOptionDto>().ReverseMap();
            CreateMap<QmTrainingOptionTable, TrainingOptionTableDto>().ReverseMap();
            CreateMap<QmTrainingSchemaElem, TrainingSchemaElemDto>().ReverseMap();
            CreateMap<QmTrainingSchemaExtended, TrainingSchemaDto>().ReverseMap();
            CreateMap<QmTrainingGraphElement, TrainingGraphDto>().ReverseMap();

            CreateMap<QmModule, ModuleDto>().ReverseMap();
            CreateMap<QmModuleTable, ModuleTableDto>().ReverseMap();
            CreateMap<QmModuleComponent, ModuleComponentDto>().ReverseMap();
            CreateMap<QmModuleComponent, ModuleComponentDto>().ReverseMap();
            // ModuleComponentDto is a shared destination for several component types, so a
            // module's theory, document, training, sequence and programmable entries can all be
            // turned into the same DTO, and each map back goes to whichever type the caller
            // requests.
            CreateMap<QmModuleTheoryComponent, ModuleComponentDto>().ReverseMap();
            CreateMap<QmDocumentTable, ModuleComponentDto>().ReverseMap();
            CreateMap<QmTrainingTable, ModuleComponentDto>().ReverseMap();
            CreateMap<QmSequenceTaskTable, ModuleComponentDto>().ReverseMap();
            CreateMap<QmProgrammableTaskTable, ModuleComponentDto>().ReverseMap();

            CreateMap<Program, CourseDto>().ReverseMap();
            CreateMap<QmCourse, CourseDto>().ReverseMap();
            CreateMap<QmCourseTable, CourseTableDto>().ReverseMap();
            CreateMap<QmCourseModule, CourseModuleDto>().ReverseMap();
            CreateMap<QmCourseModule, CourseModuleTableDto>().ReverseMap();
            CreateMap<QmCourseModuleTable, CourseModuleTableDto>().ReverseMap();

            CreateMap<QmTicket, TicketDto>().ReverseMap();
            CreateMap<QmTicketTable, TicketTableDto>().ReverseMap();
            CreateMap<QmTicketQuestionTable, TicketQuestionTableDto>().ReverseMap();

            CreateMap<QmTestingRegulation, TestingRegulationDto>().ReverseMap();
            CreateMap<QmTestingRegulationTable, TestingRegulationTableDto>().ReverseMap();

            CreateMap<QmFile, FileDto>().ReverseMap();

            CreateMap<CourseTrainingDataDto, QmCourseTrainingData>().ReverseMap();
            // Four protocol testing DTOs map to and from QmProtocolThemeTestingData; each takes
            // only the members it shares by name with that type.
            CreateMap<ProtocolTheoryTestingDataDto, QmProtocolThemeTestingData>().ReverseMap();
            CreateMap<ProtocolThemeDto, QmProtocolTheme>().ReverseMap();
            CreateMap<ProtocolQuestionDto, QmProtocolQuestionExtended>().ReverseMap();
            CreateMap<ProtocolAnswerDto, QmProtocolAnswer>().ReverseMap();
            CreateMap<ProgrammableInteractiveTableDto, QmProgrammableVariable>().ReverseMap();

            CreateMap<ProtocolProgrammableTestingDataDto, QmProtocolThemeTestingData>().ReverseMap();
            CreateMap<ProtocolTrainingTestingDataDto, QmProtocolThemeTestingData>().ReverseMap();
            CreateMap<ProtocolSequenceTestingDataDto, QmProtocolThemeTestingData>().ReverseMap();

            CreateMap<ProtocolHeaderDto, QmProtocolHeader>().ReverseMap();
            CreateMap<ProtocolTableDto, QmProtocolTable>().ReverseMap();
            CreateMap<ProtocolMarkDto, QmProtocolMark>().ReverseMap();
            // This map has no ReverseMap, so UserProgramTreeDto cannot be mapped back to
            // QmProtocolMark. Mark is ignored, so it keeps the value it had before mapping instead
            // of taking one from the source.
            CreateMap<QmProtocolMark, UserProgramTreeDto>().ForMember(m => m.Mark, o => o.Ignore());
            CreateMap<ProtocolThemeTableDto, QmProtocolThemeTable>().ReverseMap();
            CreateMap<ProtocolQuestionTableDto, QmProtocolQuestionTable>().ReverseMap();
        }
    }
}
