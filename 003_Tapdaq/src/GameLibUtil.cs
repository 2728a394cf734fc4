// The namespace the entity-action files import; declared so their `using GameLib.Util;` resolves.
namespace GameLib.Util
{
}
