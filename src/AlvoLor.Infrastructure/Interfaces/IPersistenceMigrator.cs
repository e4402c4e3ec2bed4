/*
 * Declares one synchronous, parameterless Migrate call that returns no result.
 */
namespace AlvoLor.Infrastructure.Interfaces;

public interface IPersistenceMigrator
{
    void Migrate();
}
