// Replacement for Telerik UI for WPF: namespaces that the code imports but takes no type from.
// Each needs one type to exist.
namespace Telerik.Windows.Controls.TreeView
{
    internal static class NamespaceMarker { }
}

namespace Telerik.Windows.Controls.TreeListView
{
    internal static class NamespaceMarker { }
}

namespace Telerik.Windows.Controls.Navigation
{
    internal static class NamespaceMarker { }
}

namespace Telerik.Windows.Controls.Docking
{
    internal static class NamespaceMarker { }
}

namespace Telerik.Windows.Controls.Data.DataFilter
{
    internal static class NamespaceMarker { }
}
