namespace WE.Services;

/// <summary>
/// The user table's search fields (search_param), as GetUserSearchPredicate numbers them
/// </summary>
internal enum SearchByEnum
{
    byName = 0,
    byPersonnelNumber = 1,
    byFIO = 2,
    byLogin = 3,
    byEmail = 4,
    byPost = 6,
    byDepartment = 7,
    byUserChanged = 8
}
