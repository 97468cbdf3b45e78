/*
 * Declares small one-property interfaces, each naming a single capability such as a key, name,
 * number, parent link, removal flag, change stamp or file payload, so code can work with any type
 * that has that capability without knowing the concrete type.
 */
using System;

namespace WE.Domain.Core.Interfaces
{
    public interface IAsopId<T>
    {
        T AsopId { get; set; }
    }

    public interface IChangedBy
    {
        string UserHasChanged { get; set; }
    }

    public interface IDataArea
    {
        Guid? FilialId { get; set; }

        /// <summary>
        /// Nullable reference to the Filial entity, declared next to its nullable FilialId; either
        /// one may be null.
        /// </summary>
        Entities.Filial? Filial { get; set; }
    }

    public interface IDateOfChange
    {
        DateTime DateOfChange { get; set; }
    }

    public interface IDeb
    {
        Guid? DebId { get; set; }

        string DebName { get; set; }

        int? DebVersion { get; set; }

        DateTime? DebDateOfChange { get; set; }
    }

    public interface IDescription
    {
        string Description { get; set; }
    }

    public interface IFile
    {
        byte[] FileData { get; set; }

        string FileExtension { get; set; }
    }

    public interface IGlobalKey<TKey>
    {
        /// <summary>
        /// Only a getter is declared, so the key cannot be set through this interface.
        /// </summary>
        TKey GlobalId { get; }
    }

    public interface IInternal
    {
        bool Internal { get; set; }
    }

    public interface INamed
    {
        string Name { get; set; }
    }

    public interface INumbered
    {
        int? Num { get; set; }
    }

    public interface IParent
    {
        Guid? ParentId { get; set; }
    }

    public interface IPrimaryKey
    {
        Guid Id { get; set; }
    }

    public interface IRemoved
    {
        bool Removed { get; set; }
    }
}
