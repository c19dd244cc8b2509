// Stand-in for Axiom's engine core (Axiom.Core): Camera.cs names the namespace and uses nothing from it.
namespace Axiom.Core
{
}
