// Namespaces of the lost settings manager that some files still import; nothing of them is used any more.
namespace Peldedex.UserSettings.ENUMs
{
}

namespace Peldedex.IO.Tools.PlayerPrefsManipulation
{
}
