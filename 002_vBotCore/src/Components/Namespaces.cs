// Namespaces the Components and Dump files name in their usings; their own files are not in
// this checkout, so each is declared here empty.

namespace vBot.Controls { }
namespace vBot.Controls.UserFields.SmartFields { }
namespace vBot.Core.Client.Account { }
namespace vBot.Core.Components.Scripting.Framework { }
namespace vBot.Core.Network.Handler.Agent.Job { }
namespace vBot.Core.Network.Handler.Agent.Party { }
namespace vBot.Core.Network.Handler.Agent.Shop { }
namespace vBot.Core.Managers { }
namespace vBot.Core.Definitions { }
namespace vBot.Core.Objects.Reference { }
namespace vBot.Core.Statistics { }
namespace vBot.Core.Events { }
namespace vBot.Core.Extensions.ScriptSystem { }
namespace vBot.Core.Helpers.RenrivoHelpers { }
namespace vBot.Core.Environments { }
namespace vBot.Core.Objects.Internal { }
namespace vBot.Core.ProxifiedObjects { }
