/*
 * The base for value objects whose equality comes from the components a subclass yields. Two
 * objects are equal when they have the same runtime type and their components are equal pairwise,
 * in order.
 */
using WE.Domain.Core.ValueObjects.Interfaces;

namespace WE.Domain.Core.ValueObjects.Base;

public abstract class ValueObject : IEqualityComponentGettable
{
	public abstract IEnumerable<object> GetEqualityComponents();

	protected static bool EqualOperator(ValueObject left, ValueObject right)
	{
		// Exactly one null operand gives false, and two null operands give true.
		if (Equals(left, null) ^ Equals(right, null))
		{
			return false;
		}

		return Equals(left, null) || left.Equals(right);
	}

	protected static bool NotEqualOperator(ValueObject left, ValueObject right) => !EqualOperator(left, right);

	public override bool Equals(object? obj)
	{
		if (Equals(obj, null) || obj!.GetType() != GetType())
		{
			return false;
		}

		var other = (ValueObject)obj;
		return GetEqualityComponents().SequenceEqual(other.GetEqualityComponents());
	}

	/// <summary>
	/// XORs the component hashes, with null counting as 0. Aggregate has no seed here, so a
	/// subclass must yield at least one component or this throws.
	/// </summary>
	public override int GetHashCode() => GetEqualityComponents().Select(x => x != null ? x.GetHashCode() : 0).Aggregate((x, y) => x ^ y);
}
