using WE.Services.ICorporateReferenceInteraction.Models;

namespace WE.Interaction.CorporateReference.Models
{
    /// <summary>
    /// Built only from exported user records; the constructor takes no login, so Login stays null
    /// unless it is set later.
    /// </summary>
    public sealed class User : IUser
    {
        /// <summary>
        /// User identifier.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Login.
        /// </summary>
        public string Login { get; set; }
        /// <summary>
        /// User surname.
        /// </summary>
        public string Surname { get; set; }
        /// <summary>
        /// User firstname.
        /// </summary>
        public string Firstname { get; set; }
        /// <summary>
        /// User middlename.
        /// </summary>
        public string Middlename { get; set; }
        /// <summary>
        /// User table number.
        /// </summary>
        public string TableNumber { get; set; }
        /// <summary>
        /// Post identifier.
        /// </summary>
        public string PostId { get; set; }
        /// <summary>
        /// Department identifier.
        /// </summary>
        public string DepartmentId { get; set; }
        /// <summary>
        /// Filial identifier.
        /// </summary>
        public string FilialId { get; set; }

        /// <summary>
        /// User.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="surname">User surname.</param>
        /// <param name="firstname">User firstname.</param>
        /// <param name="middlename">User middlename.</param>
        /// <param name="tableNumber">User table number.</param>
        /// <param name="postId">Post identifier.</param>
        /// <param name="departmentId">Department identifier.</param>
        /// <param name="filialId">Filial identifier.</param>
        public User(string id, string surname, string firstname, string middlename, string tableNumber, string postId, string departmentId, string filialId)
        {
            // The constructor arguments follow the export order of surname, first name and middle
            // name, so swapping them would quietly mix up name parts.
            Id = id;
            Surname = surname;
            Firstname = firstname;
            Middlename = middlename;
            TableNumber = tableNumber;
            // Post, department and filial identifiers are raw codes from the export and are not
            // checked against the lists returned next to them.
            PostId = postId;
            DepartmentId = departmentId;
            FilialId = filialId;
        }
    }
}
