/*
 * Holds only an empty protected Execute method.
 */
namespace BelbeTro.Web.Client;

public class _Imports
{
    protected void Execute()
    {
    }
}
