namespace WE.Services;

// Значения SearchTableDto.search_param (поле поиска), которые разбирает DesignerService.

/// <summary>Поиск документов библиотеки</summary>
internal enum DocumentSearchParam { AllRecords, ByNum, ByName, ByUser }

/// <summary>Поиск тестовых заданий (3 - закладка документа)</summary>
internal enum SearchParams { Common, Num, Name, Publisher = 4, UserHasChanged }

/// <summary>Поиск учебных единиц модуля</summary>
internal enum SearchParam { Any, Num, Name, BranchName, ChangedUser }

/// <summary>Поиск учебных курсов</summary>
internal enum ProgramSearchParams { Name_Num, Num, Name, Regulation, Username }

/// <summary>Поиск билетов</summary>
internal enum TicketSearchParam { TicketNum = 1, UserName = 3 }

/// <summary>Поиск вариантов тренировки</summary>
internal enum TrainingOptionSearchField { Num = 1, UserHasChanged = 3 }

/// <summary>Поиск по номеру и названию</summary>
internal enum CommonSearchType { ByNameOrNumber, ByNumber, ByName }

/// <summary>Поиск заданий последовательности (0-2 - CommonSearchType)</summary>
internal enum SequenceTaskSearchType { ByChangedUserName = 3 }

/// <summary>Поиск учебных единиц, не включенных в модуль</summary>
internal enum FindingComparison { GlobSearch, Num, Name, UserHasChanged }
