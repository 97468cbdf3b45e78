/*
 * A value object with ticket bytes and an optional expiry. It is compared by value and converted
 * to and from UTF-8 JSON bytes with System.Text.Json.
 */
using System.Text.Json;
using WE.Domain.Core.ValueObjects.Base;

namespace WE.Domain.Core.ValueObjects;

public sealed class AuthenticationTicket : ValueObject
{
	public DateTime? Expires { get; set; }
	public byte[] Ticket { get; set; } = null!;

	/// <summary>
	/// Lets JsonSerializer create the object and then fill the settable properties.
	/// </summary>
	public AuthenticationTicket()
	{
	}

	public AuthenticationTicket(DateTime? expires, byte[] ticket)
	{
		Expires = expires;
		Ticket = ticket;
	}

	public override IEnumerable<object> GetEqualityComponents()
	{
		yield return Expires!;
		// Byte arrays compare by reference, so the bytes are compared as Base64 text.
		yield return Ticket is null ? null! : Convert.ToBase64String(Ticket);
	}

	public static byte[]? Serialize(AuthenticationTicket? obj) => obj == null ? null : JsonSerializer.SerializeToUtf8Bytes(obj);

	/// <summary>
	/// Null or empty input returns null instead of attempting to parse.
	/// </summary>
	public static AuthenticationTicket? Deserialize(byte[]? data) => data == null || data.Length == 0 ? null : JsonSerializer.Deserialize<AuthenticationTicket>(data);
}
