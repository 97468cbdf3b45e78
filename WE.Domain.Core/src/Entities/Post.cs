/*
 * Stores a job position with an optional global key and the list of users holding it. Number, name
 * and filial go to the DataAreaEntity base.
 */
using WE.Domain.Core.Entities.Base;
using WE.Domain.Core.Interfaces;

namespace WE.Domain.Core.Entities;

/// <summary>
/// Должность
/// </summary>
public sealed class Post : DataAreaEntity, IGlobalKey<string>
{
    public string? GlobalId
    {
        get;
        set;
    }

    public ICollection<User> Users
    {
        get;
        set;
    } = new List<User>();

    public Post()
    {
        
    }
    
    /// <summary>
    /// Leaves GlobalId null; use the five-argument constructor to give a key at creation.
    /// </summary>
    public Post(int? num, string name, Guid? filialId, string userHasChanged) : base(num, name, filialId, userHasChanged)
    {
    }
    
    public Post(int? num, string name, Guid? filialId, string? globalId, string userHasChanged) : base(num, name, filialId, userHasChanged)
    {
        GlobalId = globalId;
    }

    /// <summary>
    /// Update overwrites GlobalId even with null, so passing null clears an existing key.
    /// UpdateGlobalId changes only the key and leaves number, name and filial alone.
    /// </summary>
    public void Update(int? num, string name, Guid? filialId, string? globalId, string userHasChanged)
    {
        GlobalId = globalId;
        base.Update(num, name, filialId, userHasChanged);
    }

    public void UpdateGlobalId(string? globalId, string userHasChanged)
    {
        GlobalId = globalId;
        base.Update(userHasChanged);
    }
}
