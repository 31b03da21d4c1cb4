// Namespaces that the game's files import but in which nothing is declared.
namespace Taldatec.CoAdapt.Data.Costs
{
}

namespace Taldatec.CoAdapt.MapEditor.Gestures
{
}

namespace Taldatec.CoAdapt.MapEditor.Data.MapElements
{
}

namespace Taldatec.CoAdapt.MapEditor.Interfaces
{
}

namespace Taldatec.CoAdapt.MapEditor.Tools.DeleteOnCollide
{
}

namespace Taldatec.CoAdapt.MapEditor.Tools.DraggingTool
{
}

namespace Taldatec.CoAdapt.Data.CityElements
{
}
