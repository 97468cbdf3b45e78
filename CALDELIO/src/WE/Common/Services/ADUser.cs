/*
 * Holds the directory attributes of one user and derives WinLogin, a lowercase "domain\account"
 * name built from DistinguishedName and UserPrincipalName. ADService uses WinLogin to keep each
 * user only once in its result lists.
 */
namespace WE.Common.Services
{
    public class ADUser
    {
        public string Surname { get; set; }
        public string GivenName { get; set; }
        public string UserPrincipalName { get; set; }
        public string EmailAddress { get; set; }
        public string TelephoneNumber { get; set; }
        public string DistinguishedName { get; set; }
        public string CompayName { get; set; }
        public List<string> Groups { get; set; }
        private string? _winLogin { get; set; }
        public string WinLogin
        {
            get
            {
                if (String.IsNullOrEmpty(_winLogin))
                {
                    var tmpDCValue = "";
                    var TmpSplit = (DistinguishedName ?? "").Split(',');
                    foreach (var it in TmpSplit)
                    {
                        var tmpCurrVal = it.Split('=');
                        if (tmpCurrVal.Length >= 2)
                        {
                            var tmpDomainField = tmpCurrVal[0];
                            var tmpDomainValue = tmpCurrVal[1];
                            // The field name must be exactly "DC" in upper case, and only the
                            // first DC component is used.
                            if (tmpDomainField == "DC")
                            {
                                tmpDCValue = tmpDomainValue;
                                break;
                            }
                        }
                    }
                    var TmpSplitPrinciple = (UserPrincipalName ?? "").Split('@');
                    if (TmpSplitPrinciple.Length >= 2)
                    {

                        if (String.IsNullOrEmpty(tmpDCValue))
                        {
                            _winLogin = (TmpSplitPrinciple[1] + "\\" + TmpSplitPrinciple[0]).ToLower();
                        }
                        else
                        {
                            _winLogin = (tmpDCValue + "\\" + TmpSplitPrinciple[0]).ToLower();
                        }
                    }
                    else
                    {
                        // A UPN without "@" is used whole; a null UPN gives "", which is not
                        // cached, so the value is recomputed on each read.
                        _winLogin = TmpSplitPrinciple[0].ToLower();
                    }
                }

                return _winLogin;
            }
        }

        public ADUser() { }

        public ADUser(string Surname, string GivenName, string UserPrincipalName, string EmailAddress, string TelephoneNumber, string DistinguishedName, string CompayName, List<string> Groups)
        {
            this.Surname = Surname;
            this.GivenName = GivenName;
            this.UserPrincipalName = UserPrincipalName;
            this.EmailAddress = EmailAddress;
            this.TelephoneNumber = TelephoneNumber;
            this.DistinguishedName = DistinguishedName;
            this.CompayName = CompayName;
            this.Groups = Groups;
        }
    }
}
