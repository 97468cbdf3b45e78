/*
 * User profile that also carries the password as a string. Every profile value, including the
 * ticket bytes used to compute OnLine, goes to UserProfileDto unchanged. Only the password bytes
 * are handled here, passed through DES.Decrypt after the base constructor has run.
 */
using WE.Common.Security;
using WE.Domain.Core.Enums;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления профиля пользователя системы WEB API в том числе и защищённый пароль
/// </summary>
public sealed class UserProfileSecurityDto : UserProfileDto
{
    /// <summary>
    /// Пароль
    /// </summary>
    public string? Password { get; set; }

    /// <summary>
    /// Leaves Password null along with all profile values.
    /// </summary>
    public UserProfileSecurityDto()
    {
    }

    /// <summary>
    /// The password comes as bytes in fourth position, right after login. filialName,
    /// departmentName and postName are declared non-nullable here, although the base constructor
    /// accepts nulls for them.
    /// </summary>
    public UserProfileSecurityDto(Guid id, 
                                  int? num, 
                                  string? name,
                                  string? login,
                                  byte[]? password,
                                  string? email,
                                  Guid? filialId,
                                  string filialName,
                                  Guid? departmentId,
                                  string departmentName,
                                  bool departmentCurator,
                                  Guid? postId,
                                  string postName,
                                  Roles roles, 
                                  byte[]? ticket,
                                  string? globalId,
                                  string userHasChanged,
                                  DateTime dateOfChange) : base(id, 
                                                                num,
                                                                name,
                                                                login,
                                                                email,
                                                                filialId,
                                                                filialName,
                                                                departmentId,
                                                                departmentName,
                                                                departmentCurator,
                                                                postId,
                                                                postName,
                                                                roles, 
                                                                ticket,
                                                                globalId, 
                                                                userHasChanged,
                                                                dateOfChange)
    {
        // Runs after the base constructor, so the profile, roles and OnLine flag are already set.
        // The result of DES.Decrypt on the stored bytes becomes the Password string, the same step
        // ConfigDto uses for its own Password.
        Password = DES.Decrypt(password);
    }
}
