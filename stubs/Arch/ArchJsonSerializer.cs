// Stand-in for Arch.Persistence: only constructed (by the unused Gamesave), never asked to serialise anything.
namespace Arch.Persistence;

public class ArchJsonSerializer
{
}
