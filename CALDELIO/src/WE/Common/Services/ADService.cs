/*
 * Looks up directory users through System.DirectoryServices: FindOne by login, FindAll by a
 * substring of one attribute, FindByGroup by group names. Each call binds through
 * GetDirectoryEntry, which uses DomainPath or, when it is empty, discovers the default naming
 * context from RootDSE, and applies the optional credentials. Results are mapped into ADUser
 * objects carrying lowercased group names and de-duplicated by WinLogin. FindOne and FindAll
 * temporarily point DomainPath at the domain named in a "domain\name" value and restore it in
 * finally, so this property is state that changes during a call.
 */
using System.DirectoryServices;
using System.Text;

namespace WE.Common.Services
{
    public class ADService
    {
        public string DomainPath { get; set; }
        public string AccessUserName { get; set; }
        public string AccessUserPassword { get; set; }
        /// <summary>
        /// PageSize and SearchScope are copied onto every searcher; a non-zero PageSize makes the
        /// searches paged.
        /// </summary>
        public int PageSize { get; set; } = 1000;
        public SearchScope SearchScope { get; set; } = SearchScope.Subtree;

        public ADService() { }
        public ADService(string DomainPath) => this.DomainPath = DomainPath;
        public ADService(string AccessUserName, string AccessUserPassword)
        {
            this.AccessUserName = AccessUserName;
            this.AccessUserPassword = AccessUserPassword;
        }
        public ADService(string DomainPath, string AccessUserName, string AccessUserPassword) : this(DomainPath) => (this.AccessUserName, this.AccessUserPassword) = (AccessUserName, AccessUserPassword);
        public ADService(int PageSize, SearchScope SearchScope) => (this.PageSize, this.SearchScope) = (PageSize, SearchScope);
        public ADService(string DomainPath, string AccessUserName, string AccessUserPassword, int PageSize, SearchScope SearchScope) : this(DomainPath, AccessUserName, AccessUserPassword) => (this.PageSize, this.SearchScope) = (PageSize, SearchScope);

        private string[] SplitWinLogin(string Login)
        {
            var TmpSplit = Login.Split('\\');
            return TmpSplit.Length >= 2 ? new[] { TmpSplit[0], TmpSplit[1] } : new[] { null, Login };
        }

        private string EscapeLdapFilterValue(string Value)
        {
            // Backslash, asterisk, parentheses and NUL become a backslash plus two hex digits so
            // the value matches literally inside a search filter, e.g. "a*b" becomes "a\2ab"; null
            // is treated as "".
            var tmpValue = new StringBuilder();
            foreach (var ch in Value ?? "")
            {
                switch (ch)
                {
                    case '\\':
                        tmpValue.Append("\\5c");
                        break;
                    case '*':
                        tmpValue.Append("\\2a");
                        break;
                    case '(':
                        tmpValue.Append("\\28");
                        break;
                    case ')':
                        tmpValue.Append("\\29");
                        break;
                    case '\0':
                        tmpValue.Append("\\00");
                        break;
                    default:
                        tmpValue.Append(ch);
                        break;
                }
            }
            return tmpValue.ToString();
        }

        private DirectoryEntry GetDirectoryEntry()
        {
            try
            {
                if (String.IsNullOrEmpty(DomainPath))
                {
                    DomainPath = "LDAP://RootDSE";
                    var GetDomainPathDirectory = GetDirectoryEntry();
                    if (GetDomainPathDirectory.Properties.Count == 0)
                    {
                        throw new Exception("Не удалось определить базовый путь, по которому требуется привязать DirectoryEntry к каталогу");
                    }
                    DomainPath = "LDAP://" + GetDomainPathDirectory.Properties["defaultNamingContext"][0].ToString();
                    GetDomainPathDirectory.Close();
                }
                // Secure requests an authenticated bind and ReadonlyServer allows a read-only
                // server; without a user name the entry binds as the current account.
                DirectoryEntry dirRetVal = new DirectoryEntry(DomainPath, null, null, AuthenticationTypes.Secure | AuthenticationTypes.ReadonlyServer);

                if (!String.IsNullOrEmpty(AccessUserName))
                {
                    dirRetVal.Username = AccessUserName;
                    // The password is applied only together with a user name.
                    if (!String.IsNullOrEmpty(AccessUserPassword))
                    {
                        dirRetVal.Password = AccessUserPassword;
                    }
                }

                return dirRetVal;
            }
            catch
            {
                throw;
            }
        }

        private DirectorySearcher BuildUserSearcher(DirectoryEntry ExistingADServer) => new DirectorySearcher(ExistingADServer) { PropertiesToLoad = { "userPrincipalName", "distinguishedName", "sn", "givenName", "mail", "memberOf", "telephoneNumber", "company" } };

        /// <summary>
        /// Returns the first value of the property, or "" when it has none, so multi-valued
        /// attributes are reduced to their first value.
        /// </summary>
        private string GetResultPropertyValue(SearchResult result, string Name) => result.Properties[Name].Count == 0 ? "" : result.Properties[Name][0].ToString();

        private List<string> GetResultGroups(SearchResult result)
        {
            // "memberof" finds the loaded "memberOf" because result property names are looked up
            // case-insensitively.
            if (result.Properties["memberof"].Count == 0)
            {
                return new List<string>();
            }

            List<string> tmpGroups = new List<string>();
            for (int tmpListCounter = 0; tmpListCounter < result.Properties["memberof"].Count; tmpListCounter++)
            {
                bool IsAGroup = false;
                var tmpGroupName = ConvertGroupNameFromADToGroupName(result.Properties["memberof"][tmpListCounter].ToString(), out IsAGroup);
                // Only entries with a CN part count, and each domain\name is added once.
                if (IsAGroup && !tmpGroups.Contains(tmpGroupName))
                {
                    tmpGroups.Add(tmpGroupName);
                }
            }
            return tmpGroups;
        }

        private string ConvertGroupNameFromADToGroupName(string GroupNameFromAD, out bool IsAGroup)
        {
            // E.g. "CN=Admins,OU=Groups,DC=example,DC=com" yields the cn piece "CN=Admins" and the
            // first dc piece "DC=example", giving "example\admins" with IsAGroup true; with no cn=
            // piece IsAGroup is false and "" is returned. Pieces match case-insensitively and the
            // result is lowercased.
            var TmpSplit = (GroupNameFromAD ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            string tmpGroupName = "";
            string tmpDomainName = "";
            bool tmpGroupNameFind = false;
            string tmpCN = TmpSplit.Where(m => m.ToLower().Contains("cn=")).FirstOrDefault() ?? "";
            string tmpDC = TmpSplit.Where(m => m.ToLower().Contains("dc=")).FirstOrDefault() ?? "";
            if (!String.IsNullOrEmpty(tmpCN))
            {
                tmpGroupNameFind = true;
                tmpGroupName = tmpCN.ToLower().Replace("cn=", "");
            }
            if (!String.IsNullOrEmpty(tmpDC))
            {
                tmpDomainName = tmpDC.ToLower().Replace("dc=", "");
            }
            if (tmpGroupNameFind)
            {
                IsAGroup = true;
                if (!String.IsNullOrEmpty(tmpDomainName) && !String.IsNullOrEmpty(tmpGroupName))
                {
                    return tmpDomainName + "\\" + tmpGroupName;
                }
                return tmpGroupName;
            }
            IsAGroup = false;
            return tmpGroupName;
        }

        private DirectorySearcher BuildGroupSearcher(DirectoryEntry ExistingADServer) => new DirectorySearcher(ExistingADServer) { PropertiesToLoad = { "member", "distinguishedName" } };


        private string FormatGroupQueryFromList(List<string> Groups)
        {
            // Several names form an OR, e.g. ["a","b"] gives "|(cn=a)(cn=b)"; a single name first
            // becomes "(cn=a)" and then loses its outer parentheses, giving "cn=a", because
            // FindByGroup wraps the result in its own parentheses.
            string tmpValue = (Groups.Count == 0 || Groups.Count == 1) ? "" : "|";
            foreach (var itm in Groups)
            {
                tmpValue += "(" + FormatGroupNameToADFormat(GetGroupNameWithoutDC(itm)) + ")";
            }

            return Groups.Count == 1 ? tmpValue.Substring(1, tmpValue.Length - 2) : tmpValue;
        }

        private string FormatGroupNameToADFormat(string GroupName) => "cn=" + EscapeLdapFilterValue(GroupName);

        private string GetGroupNameWithoutDC(string GroupName)
        {
            // Drops a "domain\" prefix so names produced by GetResultGroups, e.g.
            // "example\admins", can be passed back in; a name without a backslash is returned as
            // given.
            var TmpSplit = (GroupName ?? "").Split('\\');
            string result = "";
            if (TmpSplit.Length >= 2)
            {
                result = TmpSplit[1] ?? "";
            }
            else
            {
                result = GroupName;
            }

            return result;
        }

        public ADUser FindOne(string Login)
        {
            if (String.IsNullOrEmpty(Login))
            {
                throw new Exception("Не указан логин искомого пользователя");
            }
            // Lowercased before splitting, so both the domain used for binding and the account
            // name searched are lowercase.
            Login = Login.Trim().ToLower();

            DirectoryEntry entry = null;
            // DomainPath is saved here and restored in finally, also on exceptions, because a
            // domain prefix in the login replaces it for this search only.
            var PathTmp = DomainPath;
            try
            {
                var TmpSplit = SplitWinLogin(Login);
                if (!String.IsNullOrEmpty(TmpSplit[0]))
                {
                    DomainPath = "LDAP://" + TmpSplit[0];
                }
                entry = GetDirectoryEntry();
                var searcher = BuildUserSearcher(entry);
                searcher.Filter = String.Format("(&(objectClass=user)(objectCategory=person)(samaccountName={0}))", EscapeLdapFilterValue(TmpSplit[1]));
                searcher.PageSize = PageSize;
                searcher.SearchScope = SearchScope;
                var result = searcher.FindOne();
                // No match returns null rather than throwing.
                if (result == default(SearchResult)) return null;
                return new ADUser(GetResultPropertyValue(result, "sn"), GetResultPropertyValue(result, "givenName"), GetResultPropertyValue(result, "userPrincipalName"), GetResultPropertyValue(result, "mail"), GetResultPropertyValue(result, "telephoneNumber"), GetResultPropertyValue(result, "distinguishedName"), GetResultPropertyValue(result, "company"), GetResultGroups(result));
            }
            catch
            {
                throw;
            }
            finally
            {
                if (entry != null)
                {
                    entry.Close();
                }
                DomainPath = PathTmp;
            }
        }

        public List<ADUser> FindAll(ADSearchType SeachType, string SeachValue)
        {
            // The length check runs before Trim, so surrounding spaces count towards the three
            // characters.
            if (String.IsNullOrEmpty(SeachValue) || SeachValue.Length < 3)
            {
                throw new Exception("Строка поиска должна содержать минимум 3 символа");
            }
            SeachValue = SeachValue.Trim().ToLower();

            DirectoryEntry entry = null;
            var PathTmp = DomainPath;
            try
            {
                // Only a SamAccountName search reads a "domain\name" value; for other types the
                // backslash is escaped and searched literally.
                if (SeachType == ADSearchType.SamAccountName)
                {
                    var TmpSplit = SplitWinLogin(SeachValue);
                    if (!String.IsNullOrEmpty(TmpSplit[0]))
                    {
                        DomainPath = "LDAP://" + TmpSplit[0];
                        SeachValue = TmpSplit[1];
                    }
                }
                entry = GetDirectoryEntry();
                using var searcher = BuildUserSearcher(entry);
                searcher.PageSize = PageSize;
                searcher.SearchScope = SearchScope;
                // The enum member name, lowercased, is the attribute name, and the value is
                // wrapped in wildcards for a substring match, e.g. a SamAccountName search for
                // "abc" adds "(samaccountname=*abc*)" to the user filter.
                searcher.Filter = String.Format("(&(objectClass=user)(objectCategory=person)({0}=*{1}*))", SeachType.ToString().ToLower(), EscapeLdapFilterValue(SeachValue));
                var tmpListUsers = new List<ADUser>();
                using (var tmpResults = searcher.FindAll()) GetFindUser(tmpResults, ref tmpListUsers);
                return tmpListUsers;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (entry != null)
                {
                    entry.Close();
                }
                DomainPath = PathTmp;
            }
        }


        /// <summary>
        /// Maps each result to an ADUser and appends it unless a user with the same WinLogin is
        /// already listed, so repeated calls on one list merge results without duplicates; the list
        /// passed in is also the one returned.
        /// </summary>
        private List<ADUser> GetFindUser(SearchResultCollection results, ref List<ADUser> lstUser)
        {
            foreach (SearchResult result in results)
            {
                ADUser TmpUser = new ADUser(GetResultPropertyValue(result, "sn"), GetResultPropertyValue(result, "givenName"), GetResultPropertyValue(result, "userPrincipalName"), GetResultPropertyValue(result, "mail"), GetResultPropertyValue(result, "telephoneNumber"), GetResultPropertyValue(result, "distinguishedName"), GetResultPropertyValue(result, "company"), GetResultGroups(result));
                if (!lstUser.Any(m => m.WinLogin == TmpUser.WinLogin))
                {
                    lstUser.Add(TmpUser);
                }
            }
            return lstUser;
        }

        /// <summary>
        /// Same merge, and additionally records a pair of UserPrincipalName and CompayName for each
        /// user actually added.
        /// </summary>
        private List<ADUser> GetFindUser(SearchResultCollection results, ref List<ADUser> lstUser, ref List<KeyValuePair<string, string>> keyValuePairs)
        {
            foreach (SearchResult result in results)
            {
                ADUser TmpUser = new ADUser(GetResultPropertyValue(result, "sn"), GetResultPropertyValue(result, "givenName"), GetResultPropertyValue(result, "userPrincipalName"), GetResultPropertyValue(result, "mail"), GetResultPropertyValue(result, "telephoneNumber"), GetResultPropertyValue(result, "distinguishedName"), GetResultPropertyValue(result, "company"), GetResultGroups(result));
                if (!lstUser.Any(m => m.WinLogin == TmpUser.WinLogin))
                {
                    KeyValuePair<string, string> keyValuePair = new KeyValuePair<string, string>(TmpUser.UserPrincipalName, TmpUser.CompayName);
                    keyValuePairs.Add(keyValuePair);
                    lstUser.Add(TmpUser);
                }
            }
            return lstUser;
        }

        /// <summary>
        /// Works in two phases: first it finds group objects whose cn matches any given name, then
        /// for each group it searches users whose memberOf equals that group's distinguishedName,
        /// merging them into one list de-duplicated by WinLogin. DomainPath is not restored here,
        /// so a path discovered from RootDSE stays set.
        /// </summary>
        public List<ADUser> FindByGroup(List<string> Groups)
        {
            if (Groups.Count == 0)
            {
                throw new Exception("Список групп пуст");
            }

            DirectoryEntry entry = null;
            try
            {
                entry = GetDirectoryEntry();
                using var searcher = BuildGroupSearcher(entry);
                // E.g. ["example\admins","staff"] gives
                // "(&(objectCategory=group)(|(cn=admins)(cn=staff)))", so the domain part of a
                // name does not narrow the search.
                searcher.Filter = String.Format(@"(&(objectCategory=group)({0}))", FormatGroupQueryFromList(Groups));
                searcher.PageSize = PageSize;
                searcher.SearchScope = SearchScope;

                using var results = searcher.FindAll();

                List<ADUser> lstUser = new List<ADUser>();
                foreach (SearchResult result in results)
                {
                    // The user searcher reuses the bound entry, so users are searched under the
                    // same base as the groups.
                    using var searcherUsers = BuildUserSearcher(entry);
                    searcherUsers.PageSize = PageSize;
                    searcherUsers.SearchScope = SearchScope;
                    // The distinguished name is escaped like any other filter value before it is
                    // compared with memberOf.
                    searcherUsers.Filter = String.Format(@"(&(objectClass=user)(objectCategory=person)(memberOf={0}))", EscapeLdapFilterValue(GetResultPropertyValue(result, "distinguishedName")));
                    using (var tmpUserResults = searcherUsers.FindAll()) GetFindUser(tmpUserResults, ref lstUser);
                }

                return lstUser;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (entry != null)
                {
                    entry.Close();
                }
            }
        }
    }
}
