using RzpLibrary.CSZUPData;
using RzpLibrary.Enums;
using RzpLibrary.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using WE.Interaction.CorporateReference.Models;
using WE.Services.ICorporateReferenceInteraction;
using WE.Services.ICorporateReferenceInteraction.Models;
using IConnection = WE.Services.ICorporateReferenceInteraction.Models.IConnection;
using IDepartment = WE.Services.ICorporateReferenceInteraction.Models.IDepartment;
using IFilial = WE.Services.ICorporateReferenceInteraction.Models.IFilial;
using IPost = WE.Services.ICorporateReferenceInteraction.Models.IPost;
using IUser = WE.Services.ICorporateReferenceInteraction.Models.IUser;

namespace WE.Interaction.CorporateReference
{
    /// <summary>
    ///     Represent functionality for working with corporate references.
    /// </summary>
    public class CorporateReferenceInteractionService : ICorporateReferenceInteractionService
    {
        /// <summary>
        ///     Service for load CSZUP files.
        /// </summary>
        private readonly CSZUPService _CSZUPService;
        /// <summary>
        /// .ctor
        /// </summary>
        public CorporateReferenceInteractionService()
        {
            _CSZUPService = new CSZUPService();
        }

        /// <summary>
        ///     Test connection to the corporate reference system.
        /// </summary>
        /// <param name="config">Connection settings configuration.</param>
        public async Task TestConnectionAsync(IConnection config)
        {
            // Each test loads and parses the whole export file; the connection counts as reachable
            // only when the load does not report an error.
            var responseModelCSZUP = await _CSZUPService.LoadCSZUPFile(config.Endpoint);
            // On ERROR the exception held by the response is rethrown as is, so callers see the
            // underlying load failure rather than a wrapper.
            if (responseModelCSZUP.Result == CSZUPEnums.Result.error)
                throw responseModelCSZUP.Error;
        }

        /// <summary>
        /// Load data from corporate reference.
        /// </summary>
        /// <param name="endpoint">System directory.</param>
        /// <returns>Model CSZUP formatting file.</returns>
        /// <exception cref="System.Exception">Inner exception service CSZUP.</exception>
        private async Task<CSZUPFormatFile> LoadDataFromCsZup(string endpoint)
        {
            // Every public getter calls this, so each call reads the source again; results are not
            // cached between calls.
            var responseModelCSZUP = await _CSZUPService.LoadCSZUPFile(endpoint);
            if (responseModelCSZUP.Result == CSZUPEnums.Result.error)
                throw responseModelCSZUP.Error;
            // Reached only when the result is not ERROR; the returned entity is used without a
            // null check, so callers rely on the load result carrying a body.
            return responseModelCSZUP.Entity;
        }

        /// <summary>
        /// Mapping departments data with transfer models.
        /// </summary>
        /// <param name="divisionsList">List of divisions from CSZUP format file.</param>
        /// <returns>List of mapping departments.</returns>
        private IEnumerable<IDepartment> MappingDepartments(IEnumerable<CSZUPDivisions> divisionsList)
        {
            List<IDepartment> departments = new List<IDepartment>();
            foreach (var division in divisionsList)
            {
                // Divisions flagged as organizations become filials instead, and deleted units are
                // dropped, so one division never appears in both lists.
                if (!division.IsOrganization && !division.Deleted)
                    departments.Add(new Department(division.UID, division.Descr, division.CodeOrganization));
            }

            return departments;
        }

        /// <summary>
        /// Mapping posts data with transfer models.
        /// </summary>
        /// <param name="postsList">List of posts from CSZUP format file.</param>
        /// <returns>List of mapping posts.</returns>
        private IEnumerable<IPost> MappingPosts(IEnumerable<CSZUPPosts> postsList)
        {
            List<IPost> posts = new List<IPost>();
            foreach (var post in postsList)
            {
                // Posts carry no deleted flag here, so every post in the export is returned.
                posts.Add(new Post(post.UID, post.Descr));
            }

            return posts;
        }

        /// <summary>
        /// Mapping filials data with transfer models.
        /// </summary>
        /// <param name="divisionsList">List of divisions from CSZUP format file.</param>
        /// <returns>List of mapping filials.</returns>
        private IEnumerable<IFilial> MappingFilials(IEnumerable<CSZUPDivisions> divisionsList)
        {
            List<IFilial> filials = new List<IFilial>();
            foreach (var division in divisionsList)
            {
                // This is the complement of the department filter: only organization divisions
                // that are not deleted are kept.
                if (division.IsOrganization && !division.Deleted)
                    filials.Add(new Filial(division.UID, division.Descr, division.Parent));
            }

            return filials;
        }

        /// <summary>
        /// Mapping users data with transfer models.
        /// </summary>
        /// <param name="userList">List of users from CSZUP format file.</param>
        /// <returns>List of mapping users.</returns>
        private IEnumerable<IUser> MappingUsers(IEnumerable<CSZUPUsers> userList)
        {
            List<IUser> users = new List<IUser>();
            foreach (var user in userList)
            {
                // Every user in the export is returned; a user may still point at a department or
                // filial that was filtered out as deleted.
                users.Add(new User(user.UID, user.FName, user.IName, user.OName, user.TableNumber, user.CodePost, user.CodeDivision, user.CodeOrganization));
            }

            return users;
        }

        /// <summary>
        /// Get all reference data from directory.
        /// </summary>
        /// <param name="configuration">Connection settings configuration.</param>
        public async Task<IReference> GetAllAsync(IConnection configuration)
        {
            var cszupfile = await LoadDataFromCsZup(configuration.Endpoint);
            // One file load feeds all four lists, so they come from the same snapshot; the
            // divisions list is scanned twice, once for filials and once for departments.
            var result = new Reference()
            {
                Filials = MappingFilials(cszupfile.Body.DivisionsList),
                Departments = MappingDepartments(cszupfile.Body.DivisionsList),
                Posts = MappingPosts(cszupfile.Body.PostsList),
                Users = MappingUsers(cszupfile.Body.UserList)
                
            };

            return result;
        }

        public async Task<IEnumerable<IDepartment>> GetDepartmentsAsync(IConnection configuration)
        {
            // The catch only rethrows, so load and mapping errors reach the caller unchanged.
            try
            {
                var cszupfile = await LoadDataFromCsZup(configuration.Endpoint);
                IEnumerable<IDepartment> departments = MappingDepartments(cszupfile.Body.DivisionsList);
                return departments;
            }
            catch
            {
                throw;
            }
        }

        public async Task<IEnumerable<IFilial>> GetFilialsAsync(IConnection configuration)
        {
            try
            {
                // Filials are built from the same divisions list as departments, keeping only
                // organization entries.
                var cszupfile = await LoadDataFromCsZup(configuration.Endpoint);
                IEnumerable<IFilial> filials = MappingFilials(cszupfile.Body.DivisionsList);
                return filials;
            }
            catch
            {
                throw;
            }
        }

        public async Task<IEnumerable<IPost>> GetPostsAsync(IConnection configuration)
        {
            try
            {
                // The whole file is loaded even though only the posts list is used.
                var cszupfile = await LoadDataFromCsZup(configuration.Endpoint);
                IEnumerable<IPost> posts = MappingPosts(cszupfile.Body.PostsList);
                return posts;
            }
            catch
            {
                throw;
            }
        }

        public async Task<IEnumerable<IUser>> GetUsersAsync(IConnection configuration)
        {
            try
            {
                // The whole file is loaded even though only the users list is used.
                var cszupfile = await LoadDataFromCsZup(configuration.Endpoint);
                IEnumerable<IUser> users = MappingUsers(cszupfile.Body.UserList);
                return users;
            }
            catch
            {
                throw;
            }
        }
    }
}
