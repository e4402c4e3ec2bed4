/*
 * Immutable value holding a named configuration validation message.
 */
namespace AlvoLor.Application.Responses;

/// <summary>
/// Warning defaults to false when the caller omits it.
/// </summary>
public record ConfigurationValidationError(string Name, string Message, bool Warning = false);
