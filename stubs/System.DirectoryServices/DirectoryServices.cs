// Stand-in for System.DirectoryServices, which runs on Windows only: the members ADService calls,
// carried out over LDAP with System.DirectoryServices.Protocols. The directory server is taken from
// the WE_LDAP_SERVER environment variable (host[:port], default 127.0.0.1:389); a path
// LDAP://RootDSE reads the root entry, LDAP://<dn> searches under that entry, and LDAP://<name>
// (a domain name without '=') searches under the server's defaultNamingContext.
using System.Collections;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
    public enum SearchScope { Base = 0, OneLevel = 1, Subtree = 2 }

    [Flags]
    public enum AuthenticationTypes { None = 0, Secure = 1, Encryption = 2, SecureSocketsLayer = 2, ReadonlyServer = 4, Anonymous = 16, FastBind = 32, Signing = 64, Sealing = 128, Delegation = 256, ServerBind = 512 }

    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(IEnumerable<object> values) { foreach (var v in values) InnerList.Add(v); }
        public object this[int index] => InnerList[index]!;
    }

    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, List<object>> _values = new(StringComparer.OrdinalIgnoreCase);
        internal void Add(string name, object value)
        {
            if (!_values.TryGetValue(name, out var list)) _values[name] = list = new List<object>();
            list.Add(value);
        }
        public int Count => _values.Count;
        public ResultPropertyValueCollection this[string name] =>
            new(_values.TryGetValue(name, out var list) ? list : Enumerable.Empty<object>());
    }

    public class DirectoryEntry : IDisposable
    {
        public string Path { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public AuthenticationTypes AuthenticationType { get; set; }
        private ResultPropertyCollection? _properties;

        public DirectoryEntry(string path, string? username, string? password, AuthenticationTypes authenticationType)
            => (Path, Username, Password, AuthenticationType) = (path, username, password, authenticationType);

        public ResultPropertyCollection Properties => _properties ??= LoadProperties();

        private ResultPropertyCollection LoadProperties()
        {
            var (server, dn) = Parse();
            using var connection = Connect(server);
            var response = (SearchResponse)connection.SendRequest(new SearchRequest(dn, "(objectClass=*)", Protocols.SearchScope.Base, (string[]?)null));
            return response.Entries.Count == 0 ? new ResultPropertyCollection() : DirectorySearcher.ToProperties(response.Entries[0]);
        }

        internal static string Server => Environment.GetEnvironmentVariable("WE_LDAP_SERVER") ?? "127.0.0.1:389";

        internal (string server, string dn) Parse()
        {
            var rest = (Path ?? "").StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? Path!.Substring(7) : Path ?? "";
            var server = Server;
            var slash = rest.IndexOf('/');
            if (slash >= 0 && !rest.Substring(0, slash).Contains('='))
            {
                server = rest.Substring(0, slash);
                rest = rest.Substring(slash + 1);
            }
            if (rest.Equals("RootDSE", StringComparison.OrdinalIgnoreCase)) return (server, "");
            if (rest.Contains('=')) return (server, rest);
            using var connection = Connect(server);
            var root = (SearchResponse)connection.SendRequest(new SearchRequest("", "(objectClass=*)", Protocols.SearchScope.Base, "defaultNamingContext", "namingContexts"));
            var attributes = root.Entries[0].Attributes;
            var context = attributes["defaultNamingContext"] ?? attributes["namingContexts"];
            return (server, context == null ? "" : (string)context[0]);
        }

        internal LdapConnection Connect(string server)
        {
            var connection = new LdapConnection(new LdapDirectoryIdentifier(server));
            connection.SessionOptions.ProtocolVersion = 3;
            // With no user name this stub binds anonymously, unlike System.DirectoryServices,
            // which uses the credentials of the running process.
            if (string.IsNullOrEmpty(Username))
            {
                connection.AuthType = AuthType.Anonymous;
                connection.Bind();
            }
            else
            {
                // This stub ignores AuthenticationType and always makes a simple bind with the
                // given name and password, whereas System.DirectoryServices with Secure negotiates
                // Kerberos or NTLM.
                connection.AuthType = AuthType.Basic;
                connection.Bind(new NetworkCredential(Username, Password));
            }
            return connection;
        }

        public void Close() { }
        public void Dispose() { }
    }

    public class SearchResult
    {
        internal SearchResult(ResultPropertyCollection properties) => Properties = properties;
        public ResultPropertyCollection Properties { get; }
    }

    public class SearchResultCollection : ReadOnlyCollectionBase, IDisposable
    {
        internal SearchResultCollection(IEnumerable<SearchResult> results) { foreach (var r in results) InnerList.Add(r); }
        public SearchResult this[int index] => (SearchResult)InnerList[index]!;
        public void Dispose() { }
    }

    public class DirectorySearcher : IDisposable
    {
        private readonly DirectoryEntry _searchRoot;
        public DirectorySearcher(DirectoryEntry searchRoot) => _searchRoot = searchRoot;
        public List<string> PropertiesToLoad { get; } = new();
        public string Filter { get; set; } = "(objectClass=*)";
        /// <summary>
        /// This stub never reads PageSize, so a search gets at most what the server's size limit
        /// allows. In System.DirectoryServices, a PageSize above zero pages through all matches.
        /// </summary>
        public int PageSize { get; set; }
        public SearchScope SearchScope { get; set; } = SearchScope.Subtree;

        public SearchResult? FindOne() => Search(1).Cast<SearchResult>().FirstOrDefault();
        public SearchResultCollection FindAll() => Search(0);

        private SearchResultCollection Search(int sizeLimit)
        {
            var (server, dn) = _searchRoot.Parse();
            using var connection = _searchRoot.Connect(server);
            var request = new SearchRequest(dn, Filter, (Protocols.SearchScope)(int)SearchScope, PropertiesToLoad.Count == 0 ? null : PropertiesToLoad.ToArray()) { SizeLimit = sizeLimit };
            var response = (SearchResponse)connection.SendRequest(request);
            return new SearchResultCollection(response.Entries.Cast<SearchResultEntry>().Select(e => new SearchResult(ToProperties(e))));
        }

        internal static ResultPropertyCollection ToProperties(SearchResultEntry entry)
        {
            var properties = new ResultPropertyCollection();
            // Active Directory spells the attribute types of a DN in capitals (CN=..,OU=..,DC=..).
            properties.Add("distinguishedName", Regex.Replace(entry.DistinguishedName, @"(^|,)\s*([A-Za-z]+)=", m => m.Groups[1].Value + m.Groups[2].Value.ToUpperInvariant() + "="));
            // This stub returns every value as a string. System.DirectoryServices gives typed
            // values, such as byte arrays for binary attributes and integers for numeric ones.
            foreach (DirectoryAttribute attribute in entry.Attributes.Values)
                foreach (var value in attribute.GetValues(typeof(string)))
                    properties.Add(attribute.Name, value);
            return properties;
        }

        public void Dispose() { }
    }
}
