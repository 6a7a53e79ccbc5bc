// Stand-in for the ACE hosting package: the culture provider that the service registers.
namespace Ixdalin.Ace.Hosting.Configuration
{
    public interface ICultureProvider
    {
    }

    public class AceCultureProvider : ICultureProvider
    {
    }
}
