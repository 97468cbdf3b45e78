using WE.Services.ICorporateReferenceInteraction.Models;

namespace WE.Interaction.CorporateReference.Models
{
    /// <summary>
    /// Represent filial.
    /// </summary>
    public sealed class Filial : IFilial
    {
        /// <summary>
        /// Filial identifier.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Filial name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Parent system identifier.
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// Filial.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="name">Name.</param>
        /// <param name="parentId">Parent system identifier.</param>
        public Filial(string id, string name, string parentId)
        {
            // Values are stored exactly as they come from the export, with no trimming or null
            // checks.
            Id = id;
            Name = name;
            // Filled from the division's parent, which may itself be another organization
            // division.
            ParentId = parentId;
        }
    }
}
