/*
 * Models a user record read from XML and exposes typed read-only views over a list of named
 * entries. Each computed property finds the first entry in AdditionalInfo.Properties with a given
 * property name. It then pattern-matches that entry's value as a date, a string or a nested
 * structure, and falls back to null or an empty string when the entry or the type doesn't match.
 * Name and link values go one level deeper, into the nested structure's own property list. The
 * name text is then split into three parts by word position.
 */
using RzpLibrary.CSZUPProperties;
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPData
{
    [Serializable()]
    public class CSZUPUsers
    {
        /// <summary>
        /// Creates both containers up front, so the computed properties don't dereference null on
        /// an instance built in code.
        /// </summary>
        public CSZUPUsers()
        {
            AdditionalInfo = new CSZUPAdditionalInfo();
            Properties = new CSZUPUsersProperties();
        }

        /// <summary>
        /// Date views give null when the entry is absent or isn't a date. The string views below
        /// give null when the entry is absent, but "" when it holds a null string.
        /// </summary>
        public DateTime? DateGetToWork => (AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.dateGet).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomDateTime stp ? stp.Value : null) : null);
        public DateTime? DateChangeWork => (AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.dateChange).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomDateTime stp ? stp.Value : null) : null);
        public string? CurrentActivityType => (AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.currentActivityType).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomString stp ? stp.Value ?? "" : null) : null);
        public string? Email => (AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.email).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomString stp ? stp.Value ?? "" : null) : null);
        /// <summary>
        /// True only when a removal date exists and its day is today or earlier. Only the date
        /// parts are compared, so a future removal date leaves the user not deleted. Actual and
        /// Spare are derived from this.
        /// </summary>
        public bool Deleted => AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.dateRemoveUser).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomDateTime stp ? (stp.Value is not null ? stp.Value.Value.Date <= DateTime.Now.Date : false) : false) : false;
        public string UID => Properties.UID ?? "";
        /// <summary>
        /// Reads the fio string inside the fizInfo structure and gives "" if any level is missing.
        /// </summary>
        public string Descr => (AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.fizInfo).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomStructure stp ? (stp.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.fio).FirstOrDefault() is CSZUPProperty fio ? (fio.Value is Structure.CustomString fst ? fst.Value ?? "" : "") : "") : "") : "");
        public bool Actual => !Deleted;
        public bool Spare => Deleted;

        public string? FName => GetFName(Descr);
        public string? IName => GetIName(Descr);
        public string? OName => GetOName(Descr);

        public string TableNumber => Code;

        /// <summary>
        /// With three or more words, joins every word except the last two. For example, "A B C D"
        /// gives "A B". With fewer than three words it gives "".
        /// </summary>
        private string? GetFName(string Descr)
        {
            var m = (Descr ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (m.Length >= 3)
            {
                string mm = "";
                for(int i = 0; i < m.Length - 2; i++)
                {
                    mm = (mm + (string.IsNullOrEmpty(mm) ? "" : " ") + m[i]);
                }
                return mm;
            }

            return "";
        }
        /// <summary>
        /// Returns the second-to-last word. "A B" gives "A", and "A B C D" gives "C".
        /// </summary>
        private string? GetIName(string Descr)
        {
            var m = (Descr ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (m.Length >= 2)
            {
                return m[m.Length - 2];
            }

            return "";
        }
        /// <summary>
        /// Returns the last word only when there are at least three words, so "A B" gives "" here.
        /// </summary>
        private string? GetOName(string Descr)
        {
            var m = (Descr ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (m.Length >= 3)
            {
                return m[m.Length - 1];
            }

            return "";
        }

        /// <summary>
        /// TableNumber returns this same key value.
        /// </summary>
        public string Code => (AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.key).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomString stp ? stp.Value ?? "" : "") : "");
        /// <summary>
        /// Organization, division and post each read the link string inside their nested structure,
        /// and give "" when any level is missing.
        /// </summary>
        public string CodeOrganization => (AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.currentFilial).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomStructure stp ? (stp.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.link).FirstOrDefault() is CSZUPProperty fio ? (fio.Value is Structure.CustomString fst ? fst.Value ?? "" : "") : "") : "") : "");
        public string CodeDivision => (AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.currentDivision).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomStructure stp ? (stp.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.link).FirstOrDefault() is CSZUPProperty fio ? (fio.Value is Structure.CustomString fst ? fst.Value ?? "" : "") : "") : "") : "");
        public string CodePost => (AdditionalInfo.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.currentPost).FirstOrDefault() is CSZUPProperty prop ? (prop.Value is Structure.CustomStructure stp ? (stp.Properties.Where(m => m.PropertyName == RzpLibrary.Enums.CSZUPEnums.CSZUPPropertyName.link).FirstOrDefault() is CSZUPProperty fio ? (fio.Value is Structure.CustomString fst ? fst.Value ?? "" : "") : "") : "") : "");


        [XmlElement(ElementName = "AdditionalInfo", Namespace = "http://www.1c.ru/SSL/Exchange/Message")]
        public CSZUPAdditionalInfo AdditionalInfo { get; set; }
        [XmlElement(ElementName = "КлючевыеСвойства")]
        public CSZUPUsersProperties Properties { get; set; }
    }
}
