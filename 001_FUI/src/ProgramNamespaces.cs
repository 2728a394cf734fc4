// Namespaces that files here import without using a type from them; declared so the `using` lines resolve.
namespace FUtilEvents
{
}

namespace FhDebug
{
}

namespace Framework
{
}
