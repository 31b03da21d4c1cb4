// Namespaces the map editor's files import but nothing is declared in any more.
namespace Taldatec.CoAdapt.Data.Costs
{
}

namespace Taldatec.CoAdapt.MapEditor.Gestures
{
}
