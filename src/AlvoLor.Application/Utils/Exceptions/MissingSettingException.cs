/*
 * Exception raised when a required configuration setting is absent or unusable.
 */
namespace AlvoLor.Application.Utils.Exceptions;

public class MissingSettingException : Exception
{
	public MissingSettingException(string message) : base(message)
	{
	}
}
