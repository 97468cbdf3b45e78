using System.Collections.Generic;
using WE.Services.ICorporateReferenceInteraction.Models;

namespace WE.Interaction.CorporateReference.Models
{
    /// <summary>
    /// Represent reference model.
    /// </summary>
    public sealed class Reference : IReference
    {
        #region Properties
        /// <summary>
        /// Users.
        /// </summary>
        public IEnumerable<IUser> Users { get; set; } = new List<IUser>();

        /// <summary>
        /// Departments.
        /// </summary>
        public IEnumerable<IDepartment> Departments { get; set; } = new List<IDepartment>();

        /// <summary>
        /// Posts.
        /// </summary>
        public IEnumerable<IPost> Posts { get; set; } = new List<IPost>();

        /// <summary>
        /// Filials.
        /// </summary>
        public IEnumerable<IFilial> Filials { get; set; } = new List<IFilial>();
        #endregion
    }
}
