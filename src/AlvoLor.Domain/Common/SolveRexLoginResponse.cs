/*
 * Immutable record holding the access token, its type and expiry returned by login.
 */
namespace AlvoLor.Domain.Common;
using System.Text.Json.Serialization;


public record SolveRexLoginResponse(string AccessToken, string TokenType, int ExpiresIn);
