/*
 * Holds a post's identifier, name and optional filial identifier as a mutable object implementing
 * IPost.
 */
namespace WE.Interaction.CorporateReference.Models;

using WE.Services.ICorporateReferenceInteraction.Models;

/// <summary>
/// Должность
/// </summary>
public class Post : IPost
{
    public string Id { get; set; }
    public string Name { get; set; }

    public string FilialId { get; set; }

    public Post(string id, string name, string filialId)
        : this(id, name)
    {
        FilialId = filialId;
    }

    /// <summary>
    /// Leaves FilialId null; the three-argument constructor chains here first, then sets it.
    /// </summary>
    public Post(string id, string name)
    {
        Id = id;
        Name = name;
    }
}
