/*
 * Maps a description string back to a PurposeEnum by comparing it with each member's Description
 * attribute.
 */
using System.ComponentModel;
using AlvoLor.Domain.Enums;

namespace AlvoLor.Application.Utils;

public static class EnumExtensions
{
	/// <summary>
	/// Returns the first member whose description matches, ignoring case, in the order that
	/// Enum.GetValues yields. It returns null on no match, which callers send to their default
	/// branch.
	/// </summary>
	public static PurposeEnum? ParsePurposeFromDescription(string description)
	{
		foreach (PurposeEnum value in Enum.GetValues(typeof(PurposeEnum)))
		{
			if (value.GetDescription().Equals(description, StringComparison.OrdinalIgnoreCase))
			{
				return value;
			}
		}

		return null;
	}

	private static string GetDescription<T>(this T value) where T : Enum
	{
		return value.GetAttribute<T, DescriptionAttribute>() is not DescriptionAttribute attribute
			? Convert.ToString(value) ?? throw new NullReferenceException()
			: attribute.Description;
	}

	private static object GetAttribute<T, TAttribute>(this T value)
		where T : Enum
		where TAttribute : Attribute
	{
		var type = typeof(T);

		if (!type.IsEnum)
		{
			throw new ArgumentException("Must be Enum");
		}

		// Throws NullReferenceException when the value's name is not a declared field or when that
		// field carries no attribute of the requested type.
		var fieldInfo = type.GetField(value.ToString()) ?? throw new NullReferenceException();
		return fieldInfo.GetCustomAttributes(typeof(TAttribute), false).SingleOrDefault() ?? throw new NullReferenceException();
	}
}
