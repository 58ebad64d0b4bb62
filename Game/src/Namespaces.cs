// Namespaces that the game's files import but take nothing from: an empty declaration in this assembly lets each `using` compile.
namespace UI
{
}

namespace Balancing
{
}

namespace Jaldatia
{
}

namespace TipsAndTutorials
{
}

namespace Advent
{
}

namespace AnimEvents
{
}

namespace Assets.Code.Core
{
}

namespace CustomInput
{
}

namespace Dialog
{
}

namespace Audio.Module
{
}

namespace Audio.Module.UI
{
}

namespace Audio.Services
{
}
