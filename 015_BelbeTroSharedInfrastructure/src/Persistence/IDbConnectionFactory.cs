namespace BelbeTro.Shared.Infrastructure.Persistence;

/// <summary>
/// The name some repositories use for the connection factory. It adds nothing to
/// IBelbeTroDbConnectionFactory, and the program's SqlServerConnectionFactory serves both.
/// </summary>
public interface IDbConnectionFactory : IBelbeTroDbConnectionFactory
{
}
