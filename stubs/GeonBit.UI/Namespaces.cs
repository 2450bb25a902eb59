// Stand-in for GeonBit.UI: namespaces this project only names in a `using`; they hold nothing.
namespace GeonBit.UI.DataTypes { }
namespace GeonBit.UI.Entities.TextValidators { }
namespace GeonBit.UI.GuiHelpers._9SliceLoader { }
