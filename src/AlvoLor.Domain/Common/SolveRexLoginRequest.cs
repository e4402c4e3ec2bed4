/*
 * Immutable record holding the username, password and API key sent to log in.
 */
namespace AlvoLor.Domain.Common;
using System.Text.Json.Serialization;

public record SolveRexLoginRequest(string Username,string Password, Guid ApiKey);
