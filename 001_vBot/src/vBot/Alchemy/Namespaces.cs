// Namespaces the part's files name; their members are in this part or in the core.
namespace vBot.Alchemy.Bot { }

namespace vBot.Alchemy.Bundle.Magic { }

namespace vBot.Alchemy.Bundle.Attribute { }

namespace vBot.Alchemy.Bundle.Utils { }

namespace vBot.Core.Enums { }

namespace vBot.Alchemy.Components { }
