using WE.Common.Extensions;
using WE.Common.Security;
using WE.Domain.Core.Enums;
using WE.Domain.Core.ValueObjects;
using WE.Services.Contracts.Base;

namespace WE.Services.Contracts;

/// <summary>
/// DTO-контейнер для представления профиля пользователя системы WEB API
/// </summary>
public class UserProfileDto : ReferenceBranchDto
{

    /// <summary>
    /// Глобальный идентификатор пользователя (например, в системе 1С ЕРП)
    /// </summary>
    public string? GlobalId { get; set; }

    /// <summary>
    /// Адрес эл.почты
    /// </summary>
    public string? Email { get; set; }

    /// <summary>
    /// Логин
    /// </summary>
    public string? Login { get; set; }

    /// <summary>
    /// Идентификатор группы, в которой состоит пользователь
    /// </summary>
    public Guid? DepartmentId { get; set; }

    /// <summary>
    /// Идентификатор должности пользователя
    /// </summary>
    public Guid? PostId { get; set; }
    
    /// <summary>
    /// Группы пользователей системы
    /// </summary>
    public Roles Roles { get; set; }

    /// <summary>
    /// Значения ролей
    /// </summary>
    public int[] RoleValues { get; set; }

    /// <summary>
    /// Описания ролей
    /// </summary>
    public string? RoleNames { get; }

    /// <summary>
    /// Наименование группы
    /// </summary>
    public string? DepartmentName { get; }

    /// <summary>
    /// Является ли руководителем подразделения
    /// </summary>
    public bool DepartmentCurator { get; set; }

    /// <summary>
    /// Наименование должности
    /// </summary>
    public string? PostName { get; }


    /// <summary>
    /// В сети - пользователь работает в данный момент
    /// </summary>
    public bool OnLine { get; }

    /// <summary>
    /// Профиль
    /// </summary>
    public string ProfileName => Name + " (" + Login + ")";

    
    public UserProfileDto()
    {
    }
    
    /// <summary>
    /// The ticket bytes only feed OnLine and are not kept on the object.
    /// </summary>
    public UserProfileDto(Guid id, 
                          int? num, 
                          string? name,
                          string? login,
                          string? email,
                          Guid? filialId,
                          string? filialName,
                          Guid? departmentId,
                          string? departmentName,
                          bool departmentCurator,
                          Guid? postId,
                          string? postName,
                          Roles roles,
                          byte[]? ticket, 
                          string? globalId,
                          string userHasChanged,
                          DateTime dateOfChange) : base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
    {
        Login = login;
        Email = email;
        DepartmentId = departmentId;
        DepartmentName = departmentName;
        DepartmentCurator = departmentCurator;
        PostId = postId;
        PostName = postName;
        Roles = roles;
        // Role names and values are derived once here; assigning Roles later does not update
        // RoleNames or RoleValues.
        RoleNames = roles.Description();
        RoleValues = roles.GetArrayValues();
        GlobalId = globalId;
        var authenticationTicket = AuthenticationTicket.Deserialize(ticket);
        // OnLine is true only when the ticket deserializes, has an Expires value, and that value
        // is not before DateTime.UtcNow. It is fixed at construction and does not change as time
        // passes. DateTime comparison ignores Kind.
        OnLine = authenticationTicket != null && authenticationTicket.Expires.HasValue && authenticationTicket.Expires.Value >= DateTime.UtcNow;
    }
 
    /// <summary>
    /// Builds a new profile with a fresh Id, an empty userHasChanged and the current UTC time,
    /// which ChangedDto converts to local. Department, post and global id stay null, and OnLine
    /// stays false.
    /// </summary>
    public UserProfileDto(int? num, 
                          string? fio,
                          string winLogin,
                          string? email, 
                          Roles roles,
                          Guid? filialId, 
                          string filialName) : base(Guid.NewGuid(),
                                                   num, 
                                                   fio,
                                                   filialId,
                                                   filialName,
                                                   "",
                                                   DateTime.UtcNow)
    {
        Login = winLogin;
        Email = email;
        Roles = roles;
        RoleNames = roles.Description();
        RoleValues = roles.GetArrayValues();
    }

    /// <summary>
    /// Возвращает ФИО в формате: Фамилия И.О.
    /// </summary>
    /// <returns></returns>
    public string GetSurnameAndInitials()
    {
        if(string.IsNullOrEmpty(Name))
        {
            return "";
        }
        // Runs of whitespace collapse to single spaces, so "Aaa   Bbb" still splits into two
        // parts.
        var fio = System.Text.RegularExpressions.Regex.Replace(Name.Trim(), @"\s+", " ", System.Text.RegularExpressions.RegexOptions.Multiline);
        // After trimming, a whitespace-only name becomes empty and is caught here.
        if(string.IsNullOrEmpty(fio))
        {
            return "";
        }
        var split = fio.Split(' ');
        // Examples: "Aaa Bbb" gives "Aaa B.", and "Aaa Bbb Ccc" gives "Aaa B.C.". One part or more
        // than three parts return the collapsed text unchanged.
        if(split.Length == 2)
        {
            return $"{split[0]} {split[1][0]}.";
        }
        return split.Length == 3 ? $"{split[0]} {split[1][0]}.{split[2][0]}." : fio;
    }
}
